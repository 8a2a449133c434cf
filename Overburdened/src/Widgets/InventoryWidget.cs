/*
 * Lays out one slot widget per ItemType in two horizontal rows stacked vertically, with even enum
 * values in the first row and odd ones in the second; for example, values 0 to 3 give rows 0, 2
 * and 1, 3. Each slot is subscribed to its inventory slot's change event, so it shows the new item
 * and plays a pickup animation.
 */
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Overburdened.Components;
using Overburdened.Components.Items;

namespace Overburdened.Widgets
{


    public class InventoryWidget : ListWidget
	{
		
		public const string DefaultName = "InventoryWidget";

		public InventoryWidget(AssetProvider assets, InventoryComponent inventory)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;
			MeasureTypes = MeasureTypes.WrapContent;
			Orientation = ListWidgetOrientation.Vertical;

			Inventory = inventory;

			// The owning entity's Creature component is handed to every slot widget.
			var creature = inventory.Entity.GetComponent("Creature") as CreatureComponent;

			var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

			ItemSlotSprite = new SpriteComponent(spriteSheet, "IconSlot");

			var firstOrder = InitializeSlotListWidget();
			var secondOrder = InitializeSlotListWidget();

			foreach (var itemType in Enum<ItemType>.GetValues())
			{
				var itemWidget = InitializeItemSlotWidget(assets, itemType, creature);
				var order = ((int) itemType % 2 == 0) ? firstOrder : secondOrder;
				order.Add(itemWidget);
			}

            Add(firstOrder);
            Add(secondOrder);
        }

		ListWidget InitializeSlotListWidget()
		{
			var listWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
				Orientation = ListWidgetOrientation.Horizontal
			};

			return listWidget;
		}

		ItemWidget InitializeItemSlotWidget(AssetProvider assets, ItemType itemType, CreatureComponent creature)
		{
			var widget = new ItemWidget(assets, null, creature, itemType);

			// Every slot shares the single ItemSlotSprite as its background.
			widget.Graphic = ItemSlotSprite;

			// The lambda captures this slot's widget, so each slot reacts only to changes at its
			// own item type index.
			Inventory.SlotChanged[(int) itemType].Changed += (i, t, o, newItem) =>
			{
				widget.ItemDescriptor = newItem;
				widget.StartPickupAnimation();
			};

			return widget;
		}

		public InventoryComponent Inventory { get; private set; }

		public SpriteComponent ItemSlotSprite { get; private set; }
	}
}
