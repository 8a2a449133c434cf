using System;

using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;

using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using Overburdened.Widgets;

using Microsoft.Xna.Framework;

namespace Overburdened.Screens
{
  //Inventory Menu Screen
  public class InventoryMenuScreen : MenuScreen
  {
    #region route
    /// <summary>
    /// On add
    /// </summary>
    protected override void OnAdded<TKey>(TKey key)
    {
      base.OnAdded<TKey>(key);

      //Prepare widget style
      WidgetStyle defaultWidgetStyle = OverburdenedGame.DefaultWidgetStyle;
      // The style copies the default directions but maps Previous/Next to the Left/Right controls,
      // and plays the Up effect for Left/Previous and the Down effect for Right/Next, so
      // horizontal moves sound like vertical ones.
      WidgetStyle widgetStyle = new WidgetStyle()
      {
        //Build controls
        Controls = new WidgetControls()
        {
          Up = defaultWidgetStyle.Controls.Up,
          Down = defaultWidgetStyle.Controls.Down,
          Left = defaultWidgetStyle.Controls.Left,
          Right = defaultWidgetStyle.Controls.Right,
          Previous = defaultWidgetStyle.Controls.Left,
          Next = defaultWidgetStyle.Controls.Right
        },
        //Build effects
        Effects = new WidgetEffects()
        {
          Up = defaultWidgetStyle.Effects.Up,
          Down = defaultWidgetStyle.Effects.Down,
          Left = defaultWidgetStyle.Effects.Up,
          Right = defaultWidgetStyle.Effects.Down,
          Previous = defaultWidgetStyle.Effects.Up,
          Next = defaultWidgetStyle.Effects.Down,
          HandoverFailed = defaultWidgetStyle.Effects.HandoverFailed
        }
      };
      WidgetStyle = widgetStyle;
    }

    /// <summary>
    /// On enter
    /// </summary>
    protected override void OnEnter()
    {
      base.OnEnter();

      //Setup root frame widget
      CompositeWidget rootWidget = MenuScreen.CreateTitledFrameWidget();

      //Retrieve inventory widget
      Asset<CompositeWidget> inventoryWidget = Assets.Load<CompositeWidget>(AssetPaths.Layouts.InventoryXml);

      //Retrieve or create inventory
      CreatureComponent creature = null;
      // An Inventory assigned before entering is kept as is; then creature stays null and every
      // ItemWidget is built without a creature. Only when Inventory is null is it taken from the
      // player's creature.
      if (Inventory == null)
      {
        if (Player == null)
        {
          // A Player set before entering is used; otherwise the gameplay player is looked up.
          // Either way Player.Creature must be non-null here.
          Player = RetrieveGamePlayPlayer();
        }
        creature = Player.Creature;
        Inventory = creature.Inventory;
      }

      //Prepare the inventory widget
      InventoryMenuWidget inventoryMenuWidget = PrepareInventoryWidget(inventoryWidget, creature);

      //Add the inventory widget to view on page A
      BookWidget.PageA.Add(inventoryWidget);

      //Initialize the item description widget
      ItemDescriptionWidget = new ItemDescriptionWidget(Assets)
      {
        Padding = Padding.ForTop(Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml, false).Value["StripeBouncing"].SizeInPixels.Height + 4),
      };
      // Hooked before focus is requested below, so the first focus change already refreshes the
      // description.
      inventoryMenuWidget.FocusedWidgetChanged = RefreshItemDescription;
      BookWidget.PageB.Add(ItemDescriptionWidget);

      //Add book widget and back button to the root widget
      rootWidget.Add(BookWidget);
      rootWidget.Add(CreateBackInputWidget(BackAndRestartInventoryPauseTimers));
      rootWidget.Add(CreateBackInventoryInputWidget());

      //Set layout, focus and initial widget information
      rootWidget.RefreshLayout();
      inventoryMenuWidget.RequestFocus();
      // Called by hand because the focus from RequestFocus may have been set before the handler
      // existed; a null focus leaves the page empty.
      RefreshItemDescription(null, inventoryMenuWidget.FocusedWidget);

      //Add root screen component
      RootDrawable = RootWidget = rootWidget;
    }

    /// <summary>
    /// Refreshes the item description.
    /// </summary>
    private void RefreshItemDescription(CompositeWidget previousWidget, CompositeWidget focusedItemWidget)
    {
      // The handler can fire after OnExit clears ItemDescriptionWidget, and focus can become null;
      // both cases are skipped. Each focusable slot must hold a child named "ItemWidget".
      if (ItemDescriptionWidget != null && focusedItemWidget != null)
      {
        //Lookup the item widget
        ItemWidget itemWidget = focusedItemWidget.Find("ItemWidget") as ItemWidget;

        //Refresh the item description
        ItemDescriptionWidget.RefreshDescription(itemWidget.ItemDescriptor, itemWidget.SlotType, false);
        ItemDescriptionWidget.RefreshLayout();
      }
    }

    /// <summary>
    /// Prepares the inventory widget.
    /// </summary>
    private InventoryMenuWidget PrepareInventoryWidget(CompositeWidget inventoryWidget, CreatureComponent creature)
    {
      //Lookup inventory widget asset
      Asset<SpriteSheet> sheet = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml, false);

      //Prepare sprites
      SpriteComponent slotSprite = new SpriteComponent(sheet, "IconSlot");

      //Retrieve last picked up item
      ItemDescriptor lastPickedUpItem = Inventory.LastPickedUp;

      //Lookup inventory menu widget
      InventoryMenuWidget inventoryMenuWidget = inventoryWidget.Find("InventoryMenuWidget") as InventoryMenuWidget;
      // Assign before slots request focus so the menu navigates with the style built in OnAdded.
      inventoryMenuWidget.Style = WidgetStyle;

      //Enumerate slots
      foreach (ItemType itemType in Enum<ItemType>.GetValues())
      {
        // Slot widgets in the layout are named exactly like the ItemType members; a missing name
        // makes slotWidget null and the Add below throws.
        string name = Enum<ItemType>.GetName(itemType);

        ItemDescriptor itemDescriptor = Inventory[itemType];

        //Lookup slot
        CompositeWidget slotWidget = inventoryWidget.Find(name) as CompositeWidget;

        //Create slot item widget
        ItemWidget itemWidget = new ItemWidget(Assets, itemDescriptor, creature, itemType)
        {
          Graphic = slotSprite
        };
        slotWidget.Add(itemWidget);

        //If there was an item picked up, focus on that one
        if (lastPickedUpItem != null)
        {
          // The last picked-up item gets focus once, then LastPickedUp is cleared so reopening
          // falls back to the chest slot.
          if (lastPickedUpItem.Type == itemType)
          {
            slotWidget.RequestFocus();
            Inventory.LastPickedUp = null;
          }
        }
        //Otherwise focus chest
        else if (itemType == ItemType.Chest)
        {
          // Chest is only the fallback when nothing was picked up; if the picked-up type matches
          // no slot, no slot requests focus here.
          slotWidget.RequestFocus();
        }
      }

      //Set the focus decorator
      inventoryMenuWidget.FocusedWidgetDecorator = CreateSlotSelectorWidget();

      //Yield the inventory widget
      return inventoryMenuWidget;
    }

    /// <summary>
    /// Creates the back inventory input widget.
    /// </summary>
    private Widget CreateBackInventoryInputWidget()
    {
      //Create related hot keys
      ControlTrigger hotKeys = new ControlTrigger();

      //Check for custom control scheme
      if (Input.InputControllerComponent.HasCustomControlFor("Inventory"))
      {
        // A custom binding replaces the defaults entirely; only without one is every default
        // scheme's Inventory control collected.
        hotKeys.Controls.Add(Input.InputControllerComponent.ControlsCustom.Value.Controls["Inventory"]);
      }
      //Otherwise, first found
      else
      {
        foreach (ControlScheme controlScheme in Input.InputControllerComponent.ControlsDefault.Value)
        {
          Control foundControl;
          if (controlScheme.Controls.TryGetValue("Inventory", out foundControl))
          {
            hotKeys.Controls.Add(foundControl);
          }
        }
      }

      //Add back controls, as well
      hotKeys.Controls.AddRange(OverburdenedGame.ControlsBack.Value.Controls);

      //Create base widget to track input
      return new Widget()
      {
        HotKeys = hotKeys,
        Select = BackAndRestartInventoryPauseTimers
      };
    }
    #endregion

    #region variables
    /// <summary>
    /// Gets the widget style.
    /// </summary>
    private WidgetStyle WidgetStyle
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the item description widget.
    /// </summary>
    private ItemDescriptionWidget ItemDescriptionWidget
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the player.
    /// </summary>
    public PlayerComponent Player
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the inventory.
    /// </summary>
    public InventoryComponent Inventory
    {
      get;
      set;
    }
    #endregion

    #region functions
    /// <summary>
    /// On exit
    /// </summary>
    protected override void OnExit()
    {
      // Cleared so a late focus callback does nothing, and Player and Inventory are reset so the
      // next entry looks them up again instead of reusing stale state.
      ItemDescriptionWidget = null;

      Player = null;
      Inventory = null;

      base.OnExit();
    }
    #endregion
  }
}
