using System;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Overburdened.Widgets;
using Game = SolvaRel.Game;

namespace Overburdened.Screens
{
    /// <summary>
    /// <see cref="OverburdenedScreen"/> subclass providing menu screen specific features.
    /// </summary>
    public class MenuScreen : OverburdenedScreen
    {
        /// <summary>
        /// The scroll bar size 12 pixels.
        /// </summary>
        public const int ScrollBarSize = 12;

        /// <summary>
        /// A value indicating whether this instance should be skipped during drawing.
        /// </summary>
        public bool SkipsDrawing { get; protected set; }

        /// <summary>
        /// Gets the book widget.
        /// </summary>
        /// <value>The book widget.</value>
        public BookWidget BookWidget { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuScreen"/> class.
        /// </summary>
        public MenuScreen()
        {
            // Screens underneath keep updating and drawing, so a menu shows on top of the running
            // game view.
            UpdateUnderlaying = true;
            DrawUnderlaying = true;
            // Every menu blocks the player's controls while it is shown, unless a subclass clears
            // this flag.
            TogglePlayerInput = true;
        }

        /// <summary>
        /// See <see cref="Screen.OnEnter"/>.
        /// </summary>
        protected override void OnEnter()
        {
            // The book widget is created again on each enter because OnExit sets it to null.
            base.OnEnter();

            // Setup two pages widget.
            BookWidget = CreateMenuBookWidget();

            // On entering screen things are to be drawn.
            SkipsDrawing = false;
        }

        /// <summary>
        /// See <see cref="Screen.OnUncovered"/>.
        /// </summary>
        protected override void OnUncovered()
        {
            // This undoes the flag set by EnterSubMenu once the sub-menu is popped.
            base.OnUncovered();

            // Returning to this screen means to restart drawing.
            SkipsDrawing = false;
        }

        /// <summary>
        /// See <see cref="Screen.Update"/>.
        /// </summary>
        /// <param name="gameTime">The time passed since last call to the method.</param>
        protected override void Update(GameTime gameTime)
        {
            // This only passes through to the base update.
            base.Update(gameTime);
        }

        /// <summary>
        /// See <see cref="Screen.Draw"/>.
        /// </summary>
        /// <param name="gameTime">The time passed since last call to the method.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Skip drawing during sub menus.
            if (!SkipsDrawing)
            {
                // While a sub-menu is pushed, this screen draws nothing, so the two menu layouts
                // do not overlap.
                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// Creates the title widget.
        /// </summary>
        /// <param name="instance">The sprite instance.</param>
        /// <returns>The title widget.</returns>
        protected static SpriteWidget CreateTitleWidget(Instance instance = null)
        {
            // Setup title widget.
            var titleSpriteSheetAsset = Game.Instance.AssetRepository.Load<SpriteSheet>(AssetPaths.Graphics.TitleXml);
            // If no instance is given, the title is drawn at double scale.
            instance = instance ?? new Instance
            {
                Scale = new Vector2(2).Wrap(),
            };
            return new SpriteWidget(new SpriteComponent(titleSpriteSheetAsset, "Text", instance))
            {
                Alignment = Alignment.TopCenter,
                Padding = Padding.ForTop(10)
            };
        }

        /// <summary>
        /// Creates a widget containing a frame and a title.
        /// </summary>
        /// <returns>The titled frame.</returns>
        protected static CompositeWidget CreateTitledFrameWidget(Instance frameInstance = null, Instance titleInstance = null)
        {
            // Setup title widget.
            var titleSpriteSheetAsset = Game.Instance.AssetRepository.Load<SpriteSheet>(AssetPaths.Graphics.TitleXml);
            // If no instance is given, the frame background is drawn at 75% opacity.
            frameInstance = frameInstance ?? new Instance
            {
                Color = Microsoft.Xna.Framework.Color.White.MakeTransparent(0.75f)
            };

            // Returning widget with combined components.
            CompositeWidget frameWidget = OverburdenedScreen.CreateFrameWidget();
            frameWidget.Graphic = new SpriteComponent(titleSpriteSheetAsset, "Back", frameInstance);
            // The title is added as a child, so it is laid out inside the full-resolution frame.
            frameWidget.Add(CreateTitleWidget(titleInstance));
            return frameWidget;
        }

        /// <summary>
        /// Creates the menu-specific bookwidget.
        /// </summary>
        /// <param name="topPadding">The top padding of the pages.</param>
        /// <returns>The book widget.</returns>
        protected static BookWidget CreateMenuBookWidget(int topPadding = 106)
        {
            var game = Game.Instance;
            // The default top padding of 106 leaves room for the title above the pages.
            return new BookWidget(game.AssetRepository, topPadding);
        }

        /// <summary>
        /// Creates a menu-specific widget with a header.
        /// </summary>
        /// <param name="key">The text key.</param>
        /// <returns>The header widget.</returns>
        protected TextWidget CreateBookHeaderWidget(string key)
        {
            // Header widget.
            TextWidget headerWidget = CreateMenuTextWidget(key);
            headerWidget.Alignment = Alignment.TopCenter;
            // The header is offset from the top by ScrollBarSize, which is 12 pixels.
            headerWidget.Padding = Padding.ForTop(ScrollBarSize);
            // This requires that OnEnter has already created BookWidget.
            BookWidget.PageA.Add(headerWidget);
            return headerWidget;
        }

        /// <summary>
        /// Creates the menu list widget.
        /// </summary>
        /// <returns>The menu list widget.</returns>
        protected static ListWidget CreateMenuListWidget()
        {
            // Focus stops at the first and last entries instead of wrapping around.
            return new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.Center,
                MeasureTypes = MeasureTypes.WrapContent,
                Style = OverburdenedGame.DefaultWidgetStyle,
                ChildWidgetDistance = 4,
                FocusCyclic = false
            };
        }

        /// <summary>
        /// Creates the menu list widget.
        /// </summary>
        /// <returns>The menu list widget.</returns>
        protected static ListWidget CreateMenuTooltipListWidget()
        {
            return new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.Center,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 10
            };
        }

        /// <summary>
        /// Creates a default text widget for the legend of the input elements.
        /// </summary>
        /// <param name="key">The text key.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The container widget.</returns>
        public static TextWidget CreateMenuLabelWidget(string key, Func<bool> select = null, bool constraint = false)
        {
            // Labels use the small default font.
            return CreateMenuTextWidgetSmall(key, select, constraint);
        }
        /// <summary>
        /// Creates a default text widget.
        /// </summary>
        /// <param name="key">The text key.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The container widget.</returns>
        public static TextWidget CreateMenuTextWidgetSmall(string key, Func<bool> select = null, bool constraint = false)
        {
            return CreateMenuTextWidget(OverburdenedGame.DefaultFont, key, select, constraint);
        }

        /// <summary>
        /// Creates a default text widget.
        /// </summary>
        /// <param name="key">The text key.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The container widget.</returns>
        public static TextWidget CreateMenuTextWidget(string key, Func<bool> select = null, bool constraint = false)
        {
            // Despite the plain name, this overload uses the title font; the Small variant uses
            // the default font.
            return CreateMenuTextWidget(OverburdenedGame.TitleFont, key, select, constraint);
        }

        /// <summary>
        /// Creates a menu text widget.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <param name="key">The text key.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The container widget.</returns>
        public static TextWidget CreateMenuTextWidget(Asset<SpriteFont> font, string key, Func<bool> select = null, bool constraint = false)
        {
            var game = Game.Instance;
            var settings = Settings.Instance.Value;

            // Get menu label text.
            var text = LoadLocalizedString(game.AssetRepository, "MenuLabels.resx", key);

            var widget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, font, text, select, constraint);
            // Every menu text widget shares the same sprite instance, so changing it affects all
            // of them.
            widget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
            return widget;
        }

        /// <summary>
        /// Creates the widget element for the focus.
        /// </summary>
        /// <returns>The menu focused widget decorator.</returns>
        protected static Widget CreateMenuFocusedWidgetDecorator()
        {
            var game = Game.Instance;
            var inputAsset = game.AssetRepository.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

            return new SpriteWidget(new SpriteComponent(inputAsset, "Decorator"))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForTopLeft(-4, -26)
            };
        }

        protected static TextWidget CreateTooltipWidget(string key)
        {
            // Tooltip text is always width-constrained so that long descriptions wrap.
            TextWidget infoTextWidget = CreateMenuTextWidgetSmall(key, null, true);
            infoTextWidget.Alignment = Alignment.Center;
            return infoTextWidget;
        }

        protected ListWidget CreateSimpleTooltipEntryWidget(string spriteKey, string labelKey, Color borderColor)
        {
            Asset<SpriteSheet> resource = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
            Asset<Microsoft.Xna.Framework.Graphics.Texture2D> borderResource = Assets.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(AssetPaths.Graphics.SpritesBordersPng);
            // The border color lets a tooltip entry mark the category of its sprite.
            SpriteComponent cell = new BorderedSpriteComponent(resource, borderResource, spriteKey)
            {
                BorderColor = borderColor
            };
            var cellString = new SpriteWidget(cell)
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft
            };

            return CreateSimpleTooltipEntryWidget(cellString, labelKey);
        }

        protected ListWidget CreateSimpleTooltipEntryWidget(Widget spriteWidget, string labelKey)
        {
            ListWidget entryWidget = CreateTooltipEntryListWidget();
            TextWidget labelWidget = CreateMenuTextWidgetSmall(labelKey);
            // The 4-pixel top padding lowers the label relative to the sprite beside it.
            labelWidget.Padding = Padding.ForTop(4);

            // Fill in components.
            entryWidget.Add(spriteWidget);
            entryWidget.Add(labelWidget);
            return entryWidget;
        }

        protected Widget CreateTooltipInnSpriteWidget(string spriteKey, Alignment alignment)
        {
            Asset<SpriteSheet> resource = Assets.Load<SpriteSheet>(AssetPaths.Graphics.InnXml);
            Asset<Microsoft.Xna.Framework.Graphics.Texture2D> borderResource = Assets.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(AssetPaths.Graphics.InnBordersPng);
            SpriteComponent cell = new BorderedSpriteComponent(resource, borderResource, spriteKey)
            {
                BorderColor = Color.White
            };
            return new SpriteWidget(cell)
            {
                AutoRefreshLayout = false,
                Alignment = alignment
            };
        }

        protected static ListWidget CreateTooltipEntryListWidget()
        {
            return new ListWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal,
                ChildWidgetDistance = 2
            };
        }

        protected Widget CreateSlotSelectorWidget()
        {
            // Create selector widget for a single slot.
            var inputAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

            // The slot is a fixed 23 by 23 pixels, offset by 1 pixel from its top-left corner.
            return new Widget
            {
                Name = "SlotSelectorWidget",
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.Absolute,
                AbsoluteSize = new Size(23, 23),
                Padding = Padding.ForTopLeft(1, 1),
                Graphic = new NinePatchSpriteComponent(inputAsset, "InterfaceSlot")
            };
        }

        /// <summary>
        /// The knob is returned through the ref parameter so the caller can move it as the content
        /// scrolls.
        /// </summary>
        protected Widget CreateScrollBarWidget(int absoluteHeight, ref Widget scrollBarKnobWidget)
        {
            var inputAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

            // Scroll bar.
            var scrollBarFrame = new CompositeWidget
            {
                Name = "ScrollBarFrameWidget",
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(0, absoluteHeight),
                Alignment = Alignment.CenterRight,
                Padding = Padding.ForTopRight(5, 16)
            };
            scrollBarFrame.Add(new SpriteWidget(new SpriteComponent(inputAsset, "ScrollBar"))
            {
                Name = "ScrollBarWidget",
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.FillParent),
                Padding = Padding.ForVertical(MenuScreen.ScrollBarSize, MenuScreen.ScrollBarSize)
            });
            scrollBarFrame.Add(new SpriteWidget(new SpriteComponent(inputAsset, "ScrollBarTop"))
            {
                Name = "ScrollBarTopWidget",
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
            });
            scrollBarFrame.Add(new SpriteWidget(new SpriteComponent(inputAsset, "ScrollBarBottom"))
            {
                Name = "ScrollBarBottomWidget",
                AutoRefreshLayout = false,
                Alignment = Alignment.BottomLeft,
            });
            // The knob is added last, so it sits above the track and caps in draw order.
            scrollBarKnobWidget = new SpriteWidget(new SpriteComponent(inputAsset, "ScrollBarKnob"))
            {
                Name = "ScrollBarKnobWidget",
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
            };
            scrollBarFrame.Add(scrollBarKnobWidget);

            return scrollBarFrame;
        }

        protected Widget PreparePageBSwapperWidget(Widget widget, Widget pageBTargetWidget)
        {
            // Swap page B to show the mouse hovering cell.
            widget.FocusReceived = delegate
            {
                // Page B holds exactly one widget: the one linked to the most recently focused
                // entry.
                BookWidget.PageB.Clear();
                BookWidget.PageB.Add(pageBTargetWidget);
                // The layout is refreshed by hand because automatic layout refresh is turned off
                // on these widgets.
                BookWidget.PageB.RefreshLayout();
            };

            return widget;
        }

        /// <summary>
        /// Enter a sub-menu and stop drawing on current screen.
        /// </summary>
        /// <param name="name">The sub-menu name.</param>
        /// <returns><c>true</c>, to indicate that this method handled the input.</returns>
        protected bool EnterSubMenu(string name)
        {
            // The flag is set before the push, so this screen is hidden from the first frame of
            // the sub-menu.
            SkipsDrawing = true;
            ScreenManager.PushStateValue(name);
            return true;
        }

        /// <summary>
        /// Restarts any timer for the inventory pause calculation.
        /// </summary>
        protected void RestartInventoryPauseTimers()
        {
            DungeonPlayScreen gamePlayScreen = ScreenManager.GetStateValue(ScreenNames.DungeonPlay) as DungeonPlayScreen;
            // This assumes the dungeon play state exists and is a DungeonPlayScreen; otherwise the
            // cast yields null and this line throws.
            gamePlayScreen.InventoryOpenedSince.Restart();
        }

        /// <summary>
        /// Goes back to the previous screen and restarts any timer for the inventory pause calculation.
        /// </summary>
        /// <returns><c>true</c>, to indicate that this method handled the input.</returns>
        protected bool BackAndRestartInventoryPauseTimers()
        {
            // The timer is restarted before popping the state, so the restart happens while this
            // menu is still the current screen.
            RestartInventoryPauseTimers();
            return Back();
        }

        /// <summary>
        /// Handles the restart of a dungeon crawl on death.
        /// </summary>
        protected bool RestartGame()
        {
            // All states above the inn screen are popped, including dungeon play, so that the inn
            // becomes current.
            ScreenManager.PopStateUntil(ScreenNames.InnPlay);

            // Initiate inn to restart game play with a new dungeon.
            InnPlayScreen innPlayScreen = ScreenManager.Current as InnPlayScreen;
            // This relies on the inn screen being current once PopStateUntil returns.
            innPlayScreen.StartTheDungeonCrawl();

            return true;
        }

        /// <summary>
        /// Handles the exit of a currently played dungeon crawl.
        /// </summary>
        /// <returns><c>true</c>, to indicate that this method handled the input.</returns>
        protected bool LeaveGame()
        {
            // The dungeon play state must stay on the stack and become current for the cast below.
            ScreenManager.PopStateUntil(ScreenNames.DungeonPlay);

            // Initiate exiting the game play.
            DungeonPlayScreen gamePlayScreen = ScreenManager.CurrentValue as DungeonPlayScreen;
            gamePlayScreen.StartLeavingGame();

            return true;
        }

        /// <summary>
        /// Retrieves the player of the current active gameplay.
        /// </summary>
        /// <returns>The player component of the gameplay.</returns>
        protected PlayerComponent RetrieveGamePlayPlayer()
        {
            // A missing dungeon play state makes the cast yield null, and this method then throws.
            DungeonPlayScreen gamePlayScreen = ScreenManager.GetStateValue(ScreenNames.DungeonPlay) as DungeonPlayScreen;
            PlayerComponent player = gamePlayScreen.Player;

            return player;
        }

        /// <summary>
        /// Retrieves the dungeon of the current active gameplay.
        /// </summary>
        /// <returns>The dungeon component of the gameplay.</returns>
        protected DungeonComponent RetrieveGamePlayDungeon()
        {
            DungeonPlayScreen gamePlayScreen = ScreenManager.GetStateValue(ScreenNames.DungeonPlay) as DungeonPlayScreen;
            DungeonComponent dungeon = gamePlayScreen.Dungeon;

            return dungeon;
        }

        /// <summary>
        /// See <see cref="Screen.OnExit"/>.
        /// </summary>
        protected override void OnExit()
        {
            // The widget is released before the base exit, which clears the root widgets
            // afterwards.
            BookWidget = null;

            base.OnExit();
        }
    }
}
