/*
 * Builds a debug screen that lays out every item descriptor from the game's item database as a
 * grid of tinted cells and shows details for the cell that has focus. A private creature in a
 * throwaway dungeon is refilled with just the focused item, so attribute widgets bound to it show
 * that item's effect. Focus changes flow from ItemWidgets through FocusedItemChanged into
 * UpdateItemDescriptorWidget, which rebuilds the book description and the text lines. A cell's
 * position among ItemWidgets' children doubles as its descriptor index, so cells must stay in
 * database order. Keys move focus by cell or by row, play the item's sound, toggle a book overlay,
 * or give the focused item to the dungeon player.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SolvaRel;
using SolvaRel.Framework;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using SolvaRel.Input;
using SolvaRel.Localization;
using SolvaRel.Graphics;
using SolvaRel.Sound;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.World;
using Overburdened.Components;
using Overburdened.Widgets;
using Overburdened.Components.Items;

namespace Overburdened.Screens
{
    public class ItemDiagnosticScreen : MenuScreen
    {
        private const int ItemPadding = 1;
        private const int ItemDistance = 2;
        private const int ItemSize = 24;
        /// <summary>
        /// Cell edge in pixels: a 24 pixel sprite plus one pixel of padding on each side gives 26,
        /// and adding ItemDistance gives the 28 pixel stride between grid cells.
        /// </summary>
        private const int ItemFullSize = ItemSize + 2 * ItemPadding;
        /// <summary>
        /// Cells per grid row; Up and Down also move focus by this many cells.
        /// </summary>
        private const int GridWidth = 15;
        private const string BookFrameWidgetName = "BookFrameWidget";

        /// <summary>
        /// Owns the inventory that UpdateItemDescriptorWidget refills and feeds the attribute
        /// widgets; it is made in each OnEnter and dropped in OnExit.
        /// </summary>
        private CreatureComponent Creature { get; set; }

        private CompositeWidget ItemWidgets { get; set; }

        private ListWidget ItemDescriptorWidget { get; set; }

        private ItemDescriptionWidget ItemDescriptionWidget { get; set; }

        /// <summary>
        /// Toggled by the S key; while set, every focus change also plays the newly focused item's
        /// sound.
        /// </summary>
        private bool PlaySoundOnFocusChanged { get; set; }

        protected override void OnEnter()
        {
            base.OnEnter();

            // A dungeon built from a one-pixel tile set only so the creature has one to belong to;
            // it is never drawn by this screen.
            var dungeon = new Components.DungeonComponent(Assets, Asset.Wrap(new TileSet(Pixel.Instance.Value.Texture)), OverburdenedGame.ItemDatabase);
            Creature = new CreatureComponent(Assets, dungeon, new PointComponent());
            var entity = new Entity(0, 0, 0);
            entity.AddComponent(nameof(Creature), Creature, true);
            entity.AddComponent("Inventory", Creature.Inventory, true);

            var rootWidget = CreateFrameWidget();
            rootWidget.Graphic = new SpriteComponent(Pixel.Instance.Value.Texture,
                                                     Sprite.FullTexture,
                                                     new Instance
                                                     {
                                                         Color = Color.Black.MakeTransparent(0.66f)
                                                     });


            // Places the item grid and the descriptor text column side by side, 2 pixels apart.
            var itemsSubWidget = new ListWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForTop(4),
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal,
                ChildWidgetDistance = 2
            };

            ItemWidgets = new CompositeWidget
            {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForLeft(48),
                FocusCyclic = false
            };

            {
                ItemDescriptionWidget = new ItemDescriptionWidget(Assets);
                ItemDescriptionWidget.Padding = Padding.ForTop(14);
                // The description panel goes on the book's second page; the book only shows once B
                // puts it into the book frame.
                BookWidget.PageB.Add(ItemDescriptionWidget);

                var db = OverburdenedGame.ItemDatabase;
                var descriptors = db.Descriptors.Value;
                for (int i = 0; i < descriptors.Length; ++i)
                {
                    // Column j and row k of cell i; e.g. i = 17 with 15 columns gives column 2,
                    // row 1, so the cell is offset 28 pixels by row and 56 by column.
                    int j = i % GridWidth;
                    int k = i / GridWidth;

                    var widget = CreateItemWidget(i);
                    widget.Padding = Padding.ForTopLeft(k * (ItemFullSize + ItemDistance), j * (ItemFullSize + ItemDistance));
                    ItemWidgets.Add(widget);
                }
                // The focus handler and the green focus marker are attached only after all cells
                // exist.
                ItemWidgets.FocusedWidgetChanged = FocusedItemChanged;
                ItemWidgets.FocusedWidgetDecorator = CreateItemFocusWidget();
                itemsSubWidget.Add(ItemWidgets);
                itemsSubWidget.Add(CreateItemDescriptorWidget());

                // Starts empty; HandleInput finds it by this name and toggles BookWidget inside
                // it.
                var frameWidgetB = CreateFrameWidget();
                frameWidgetB.Name = BookFrameWidgetName;

                rootWidget.Add(CreateAttributeWidgets());
                rootWidget.Add(itemsSubWidget);
                rootWidget.Add(frameWidgetB);
                rootWidget.Add(CreateBackInputWidget());

                // Every widget here has AutoRefreshLayout off, so one explicit layout pass is
                // needed before drawing.
                rootWidget.RefreshLayout();
                RootDrawable = RootWidget = rootWidget;

                // Arrow keys need a focused cell to move from, since FindFocusedItemWidgetIndex
                // returns false while nothing is focused.
                ItemWidgets.RequestFocus();
            }
        }

        /// <summary>
        /// Called by ItemWidgets when focus moves; the change is ignored when no child is focused.
        /// </summary>
        private void FocusedItemChanged(Widget old, Widget current)
        {
            int i;
            if (FindFocusedItemWidgetIndex(out i))
                UpdateItemDescriptorWidget(i);
        }

        /// <summary>
        /// Linear scan comparing each child to the focused widget by reference; the position found
        /// is the descriptor index because cells were added in database order. When nothing matches
        /// it returns false, with i equal to the child count.
        /// </summary>
        private bool FindFocusedItemWidgetIndex(out int i)
        {
            i = 0;
            foreach (var c in ItemWidgets)
            {
                if (ReferenceEquals(c, ItemWidgets.FocusedWidget))
                    return true;

                ++i;
            }
            return false;
        }

        /// <summary>
        /// Returns the child at index, the first child for any negative index, and null when index
        /// is at or past the child count. With 15 columns, Up from cell 3 asks for -12 and lands on
        /// cell 0, while Down from the last row finds nothing and focus stays put.
        /// </summary>
        private Widget FindItemWidgetOnIndex(int index)
        {
            int i = 0;
            foreach (var c in ItemWidgets)
            {
                if (i == index)
                    return c;
                if (index < i)
                    return c;

                if (i < index)
                    ++i;
            }
            return null;
        }

        /// <summary>
        /// Builds one grid cell: a tinted background holding the item sprite. The tint flags data
        /// problems: red when the localized name or short description is blank, purple when the
        /// item has neither attributes nor skills (this overrides red), white otherwise.
        /// </summary>
        private Widget CreateItemWidget(int i)
        {
            var db = OverburdenedGame.ItemDatabase;
            var descriptor = db.Descriptors.Value[i];

            var settings = Settings.Instance.Value;
            var itemStringTable = Assets.LoadLocalizedFolder<StringTable>("Strings", "Items.resx", settings.CultureInfo, "en", false).Value;

            var color =
                String.IsNullOrWhiteSpace(itemStringTable.GetString(descriptor.Name)) ||
                String.IsNullOrWhiteSpace(itemStringTable.GetString(descriptor.ShortDescription))
                ? Color.Red
                : Color.White;

            if (descriptor.Attributes.IsEmpty && descriptor.Skills.Length == 0)
            {
                color = Color.Purple;
            }

            var w = new CompositeWidget
            {
                AutoRefreshLayout = false,
                Name = descriptor.Name ?? $"*Unknown #{i}",
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.TopLeft,
                Graphic = new SpriteComponent(Pixel.Instance.Value.Texture,
                                              Sprite.FullTexture,
                                              new Instance
                                              {
                                                  Color = color.MakeTransparent(0.5f),
                                              })
            };

            var v = new ItemWidget(Assets, descriptor)
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForAll(1)
            };
            w.Add(v);

            return w;
        }

        /// <summary>
        /// Green, half-transparent square exactly one cell in size, used as ItemWidgets' decorator
        /// for the focused cell.
        /// </summary>
        private static Widget CreateItemFocusWidget()
        {
            return new Widget
            {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.Absolute,
                AbsoluteSize = new Size(ItemFullSize, ItemFullSize),
                Alignment = Alignment.TopLeft,
                Graphic = new SpriteComponent(Pixel.Instance.Value.Texture,
                                              Sprite.FullTexture,
                                              new Instance
                                              {
                                                  Color = Color.Green.MakeTransparent(0.5f)
                                              })
            };
        }

        /// <summary>
        /// Keeps the list in ItemDescriptorWidget so UpdateItemDescriptorWidget can refill it.
        /// </summary>
        private Widget CreateItemDescriptorWidget()
        {
            ItemDescriptorWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent
            };
            return ItemDescriptorWidget;
        }

        /// <summary>
        /// Refreshes everything that depends on focused descriptor i: the book description, the
        /// private creature's inventory and the text lines.
        /// </summary>
        private void UpdateItemDescriptorWidget(int i)
        {
            var settings = Settings.Instance.Value;

            {
                var text = Assets.LoadLocalizedFolder<StringTable>("Strings", "Items.resx", settings.CultureInfo, "en", false);
            }

            var db = OverburdenedGame.ItemDatabase;
            var descriptors = db.Descriptors.Value;
            var descriptor = descriptors[i];

            ItemDescriptionWidget.RefreshDescription(descriptor, descriptor.Type, true);

            // Clearing before the pickup leaves just this one item in the inventory, so the
            // attribute widgets reflect only its effect.
            Creature.Inventory.Clear();
            Creature.Inventory.Pickup(descriptor);

            // The text lines are rebuilt from scratch on every focus change.
            ItemDescriptorWidget.Clear();
            CreateItemText("NameId: {0}", descriptor.Name);
            CreateItemText("Type: {0}", descriptor.Type.ToString());
            CreateItemStringText(@"Name", descriptor.Name);
            CreateItemStringText(@"Short", descriptor.ShortDescription);
            CreateItemText("Level: {0}", descriptor.Level);
            CreateItemText("Sound: {0}", descriptor.Sound);

            // Needed because none of the child widgets lay themselves out automatically.
            RootWidget.RefreshLayout();

            if (PlaySoundOnFocusChanged)
                PlayFocusedItemWidgetSound();
        }

        /// <summary>
        /// Formats text with args, appends the result as a line in the descriptor column and
        /// returns the widget so callers can recolour it.
        /// </summary>
        private TextWidget CreateItemText(string text, params object[] args)
        {
            var itemTextWidget = CreateTextWidgetDefault(String.Format(text, args));
            // Gives this line its own Instance, whose Color CreateItemStringText may then set to
            // red.
            itemTextWidget.GraphicSprite.Instance = new Instance();
            ItemDescriptorWidget.Add(itemTextWidget);

            return itemTextWidget;
        }

        /// <summary>
        /// Shows the localized string for id under the label msg, in red when it is missing or
        /// blank, followed by an indented line with the string table's comment for id when there is
        /// one.
        /// </summary>
        private void CreateItemStringText(string msg, string id)
        {
            var s = Settings.Instance.Value;
            var text = Assets.LoadLocalizedFolder<StringTable>("Strings", "Items.resx", s.CultureInfo, "en", false).Value;

            var itemText = text.GetString(id);
            var itemTextWidget = CreateItemText("{0}: {1}", msg, itemText);
            if (String.IsNullOrWhiteSpace(itemText))
            {
                itemTextWidget.GraphicSprite.Instance.Color = Color.Red;
            }

            var comment = text.GetComment(id);
            if (!String.IsNullOrWhiteSpace(comment))
            {
                CreateItemText("    # Comment: {0}", comment);
            }
        }

        /// <summary>
        /// One AttributeWidget per attribute, all bound to Creature, so they follow the focused
        /// item once UpdateItemDescriptorWidget puts it in the inventory.
        /// </summary>
        private Widget CreateAttributeWidgets()
        {
            var l = new ListWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal
            };

            l.Add(CreateAttributeWidget(AttributeType.Attack));
            l.Add(CreateAttributeWidget(AttributeType.Defense));
            l.Add(CreateAttributeWidget(AttributeType.Vitality));
            l.Add(CreateAttributeWidget(AttributeType.Speed));
            l.Add(CreateAttributeWidget(AttributeType.Luck));

            return l;
        }

        private AttributeWidget CreateAttributeWidget(AttributeType attributeType)
        {
            return new AttributeWidget(Assets, Creature, attributeType);
        }

        /// <summary>
        /// Up and Down jump a whole row of GridWidth cells; Left and Right step one cell.
        /// </summary>
        protected override bool HandleInput(GameTime gameTime)
        {
            var k = SolvaRel.Game.Instance.InputSystem.KeyboardDevice;
            if (k.IsPressed(Keys.Up))
                Prev(GridWidth);
            else if (k.IsPressed(Keys.Down))
                Next(GridWidth);
            else if (k.IsPressed(Keys.Left))
                ItemWidgets.ChangeFocusPrevious();
            else if (k.IsPressed(Keys.Right))
                ItemWidgets.ChangeFocusNext();

            if (k.IsPressed(Keys.Enter))
                PlayFocusedItemWidgetSound();

            // Space and LeftAlt both hand the focused item to the dungeon player and consume the
            // input, so base handling is skipped; only Space also closes this screen.
            if (k.IsPressed(Keys.Space))
            {
                GrantSelectedItemToPlayer(true);
                return true;
            }

            if (k.IsPressed(Keys.LeftAlt))
            {
                GrantSelectedItemToPlayer(false);
                return true;
            }

            if (k.IsPressed(Keys.S))
                PlaySoundOnFocusChanged = !PlaySoundOnFocusChanged;

            // B toggles the book overlay: the named frame is emptied when it holds the book,
            // otherwise the book is put back in.
            if (k.IsPressed(Keys.B))
            {
                var frameWidget = RootWidget.Find(BookFrameWidgetName) as CompositeWidget;
                if (frameWidget.Count > 0)
                    frameWidget.Clear();
                else
                    frameWidget.Add(BookWidget);
                RootWidget.RefreshLayout();
            }

            return base.HandleInput(gameTime);
        }

        /// <summary>
        /// Does nothing when the dungeon screen has no player or no cell is focused. The descriptor
        /// is resolved before the pop, because OnExit nulls ItemWidgets and the index lookup needs
        /// it.
        /// </summary>
        private void GrantSelectedItemToPlayer(bool closeDiagnosticScreen = true)
        {
            var gameScreen = ScreenManager.GetStateValue("DungeonPlay") as DungeonPlayScreen;
            var player = gameScreen.Player;

            if (player == null)
                return;

            int i;
            if (!FindFocusedItemWidgetIndex(out i))
                return;

            var db = OverburdenedGame.ItemDatabase;
            var descriptors = db.Descriptors.Value;
            var descriptor = descriptors[i];

            if (closeDiagnosticScreen)
                ScreenManager.PopStateValue();

            player.Creature.Inventory.Pickup(descriptor);
        }

        /// <summary>
        /// Loads the focused descriptor's sound by its SoundName and plays it in the game's sound
        /// category; does nothing without focus.
        /// </summary>
        private void PlayFocusedItemWidgetSound()
        {
            int i;
            if (!FindFocusedItemWidgetIndex(out i))
                return;

            var db = OverburdenedGame.ItemDatabase;
            var descriptors = db.Descriptors.Value;
            var descriptor = descriptors[i];

            AudioSystem.Play(Assets.Load<SoundWave>(descriptor.SoundName), OverburdenedGame.CategorySound);
        }

        /// <summary>
        /// Moves focus times cells back; FindItemWidgetOnIndex clamps a move past the start to the
        /// first cell.
        /// </summary>
        private void Prev(int times)
        {
            int i;
            if (!FindFocusedItemWidgetIndex(out i))
                return;

            var w = FindItemWidgetOnIndex(i - times);
            if (w != null)
            {
                w.RequestFocus();
                // Explicit layout pass, as ItemWidgets has automatic layout turned off.
                ItemWidgets.RefreshLayout();
            }
        }

        /// <summary>
        /// Moves focus times cells forward; a move past the last cell finds no widget and leaves
        /// focus unchanged.
        /// </summary>
        private void Next(int times)
        {
            int i;
            if (!FindFocusedItemWidgetIndex(out i))
                return;

            var w = FindItemWidgetOnIndex(i + times);
            if (w != null)
            {
                w.RequestFocus();
                ItemWidgets.RefreshLayout();
            }
        }

        /// <summary>
        /// Empties the private inventory before the base exit, then drops references so this
        /// visit's creature and widgets aren't kept alive.
        /// </summary>
        protected override void OnExit()
        {
            Creature.Inventory.Clear();

            base.OnExit();

            Creature = null;
            ItemWidgets = null;
            ItemDescriptorWidget = null;
            ItemDescriptionWidget = null;
        }
    }
}
