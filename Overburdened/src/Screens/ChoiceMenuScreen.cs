/*
 * Presents a choice between a new item and the item the player holds in the same inventory slot.
 * Page A shows a horizontal two-option selector above the new item, and page B shows the held one.
 * ItemDescriptor must be set before entry, and PickupEntity is optional; OnExit clears both.
 * "Switch" puts the new item in the slot and hands the old one to the pickup entity. "Keep" and
 * the back input both just leave through BackAndRestartInventoryPauseTimers.
 */
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Widgets;

using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Overburdened.Screens
{
	public class ChoiceMenuScreen : MenuScreen
	{
		public EntityBase   PickupEntity   { get; set; }
		public ItemDescriptor ItemDescriptor { get; set; }

		private PlayerComponent Player { get; set; }
		private ItemDescriptionWidget ItemSwitchToWidget { get; set; }
		private ItemDescriptionWidget ItemToKeepWidget { get; set; }

		/// <summary>
		/// Horizontal list of page-wide choice columns whose focus decorator frames the inner
		/// focused label, not the whole column.
		/// </summary>
		class ChoiceListWidget : ListWidget<CompositeWidget, System.Collections.Generic.List<CompositeWidget>>
		{
			public ChoiceListWidget()
			{
				AutoRefreshLayout = false;
				Alignment = Alignment.TopLeft;
				Padding = Padding.ForTop(14);
				MeasureTypes = MeasureTypes.WrapContent;
				Orientation = ListWidgetOrientation.Horizontal;
				Style = OverburdenedGame.DefaultWidgetStyle;
				FocusCyclic = false;
			}

			protected override void RefreshDecoratorLayout()
			{
				// w drops to the focused column's own focused child when there is one; with
				// "Switch" focused, the decorator wraps its centred text rather than the page-wide
				// column box.
				if (HasActiveDecorator) {
					Widget w = FocusedWidget;
					if (FocusedWidget.FocusedWidget != null)
						w = FocusedWidget.FocusedWidget;

					FocusedWidgetDecorator.RefreshLayout(MeasureConstraints.None, w.Bounds);
				}
			}

			/// <summary>
			/// Exposes the protected decorator refresh so OnEnter can run it after the first layout
			/// pass.
			/// </summary>
			public void ForceRefreshDecoratorLayout()
			{
				RefreshDecoratorLayout();
			}
		}

		protected override void OnEnter()
		{
			base.OnEnter();

			Player = RetrieveGamePlayPlayer();

			var rootWidget = CreateFrameWidget();
			BookWidget.Alignment = Alignment.Center;
			BookWidget.Padding = Padding.None;
			
				ChoiceListWidget choiceWidget = CreateChoiceSelector();
				BookWidget.PageA.Add(choiceWidget);

				ItemSwitchToWidget = CreateItemDescriptionWidget(ItemDescriptor);
				BookWidget.PageA.Add(ItemSwitchToWidget);

				// Indexing by the new item's type fetches the held item that competes with it for
				// the same slot.
				var itemToKeep = Player.Creature.Inventory[ItemDescriptor.Type];
				ItemToKeepWidget = CreateItemDescriptionWidget(itemToKeep);
				BookWidget.PageB.Add(ItemToKeepWidget);

				rootWidget.Add(BookWidget);
				rootWidget.Add(CreateBackInputWidget(BackAndRestartInventoryPauseTimers));

			rootWidget.RefreshLayout();
			// Run after RefreshLayout so that the label bounds the decorator reads are already
			// laid out.
			choiceWidget.ForceRefreshDecoratorLayout();

			Widget w = RootWidget = rootWidget;
			RootUpdateable = RootDrawable = w;
		}

		private ItemDescriptionWidget CreateItemDescriptionWidget(ItemDescriptor itemDescriptor)
		{
			var itemWidget = new ItemDescriptionWidget(Assets);

			itemWidget.RefreshDescription(itemDescriptor, null, showItem: true);

			itemWidget.Padding = Padding.ForTop(31);

			return itemWidget;
		}

		private ChoiceListWidget CreateChoiceSelector()
		{
			var choiceWidget = new ChoiceListWidget();

			choiceWidget.Add(CreateChoiceWidget("Switch", SwitchTo));
			choiceWidget.Add(CreateChoiceWidget("Keep", BackAndRestartInventoryPauseTimers));

			choiceWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			choiceWidget.RequestFocus();

			return choiceWidget;
		}

		private CompositeWidget CreateChoiceWidget(string key, System.Func<bool> select)
		{
			// The width equals page B's and the height wraps the text, so the centred label sits
			// in the middle of a page-wide column.
			var widget = new CompositeWidget {
				AutoRefreshLayout = false,
				MeasureTypes 	  = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				Alignment 		  = Alignment.TopLeft,
				AbsoluteSize      = BookWidget.PageB.AbsoluteSize,
			};
				var choiceTextWidget = CreateMenuTextWidget(key, select);
				choiceTextWidget.Alignment = Alignment.TopCenter;

			widget.Add(choiceTextWidget);
			// Focus on the column passes down to its label, which is the widget the decorator then
			// tracks.
			widget.FocusReceived = delegate { choiceTextWidget.RequestFocus(); };

			return widget;
		}

		private bool SwitchTo()
		{
			// The held item is read before its slot is emptied and the new item picked up, so it
			// can still be handed to the entity. Both Try setters are called on it; with no
			// PickupEntity, the replaced item is not placed anywhere.
			Components.InventoryComponent inv = Player.Creature.Inventory;
			var itemToKeep = inv[ItemDescriptor.Type];

			inv[ItemDescriptor.Type] = null;
			inv.Pickup(ItemDescriptor);

			if (PickupEntity != null) {
				ChestComponent.TrySetItemDescriptor(PickupEntity, itemToKeep);
				PickupComponent.TrySetItemDescriptor(PickupEntity, itemToKeep);
			}
			
			return BackAndRestartInventoryPauseTimers();
		}

		protected override void OnExit()
		{
			// After this reset, the next entry needs ItemDescriptor set again, or the Type lookups
			// in OnEnter throw on null.
			PickupEntity   = null;
			ItemDescriptor = null;
			Player         = null;
			ItemSwitchToWidget = null;
			ItemToKeepWidget = null;

			base.OnExit();
		}
	}
}
