/*
 * Builds the top-level help page as a menu of five entries. Dungeon and Player open sub-menus,
 * Progress and Inn show sprite grids as tooltips, and Back is bound to the Back method. Each grid
 * is a stack of rows made by CreateInnSpriteTooltipListWidget. Each row holds cells from
 * CreateInnSpriteTooltipWidget, and each cell stacks a bordered inn sprite over a localized label.
 * OnEnter places the menu on the book's first page, refreshes layout once and installs the frame
 * as the screen's root.
 */
#region Using Directives

using System;


using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpriteFont = SolvaRel.Graphics.SpriteFont;
using Microsoft.Xna.Framework.Input;

using Overburdened.Components;
using Overburdened.Widgets;

#endregion

namespace Overburdened.Screens
{
    /// <summary>
    /// Keeps no fields of its own; all widgets are recreated in OnEnter.
    /// </summary>
    public class HelpMenuScreen : MenuScreen
    {
        #region Protected Methods

        protected override void OnEnter()
        {
            base.OnEnter();

            // Create widgets
            var rootWidget = MenuScreen.CreateTitledFrameWidget();
            CreateBookHeaderWidget("HeaderHelp");

            // Dungeon and Player call EnterSubMenu with a screen key, while Progress and Inn get
            // no action and only carry tooltips.
            var dungeonLabelWidget = MenuScreen.CreateMenuLabelWidget("Dungeon", () => EnterSubMenu("HelpDungeonMenu"));
            var dungeonTooltipWidget = MenuScreen.CreateTooltipWidget("DungeonTooltip");
            var playerLabelWidget = MenuScreen.CreateMenuLabelWidget("Player", () => EnterSubMenu("HelpPlayerMenu"));
            var playerTooltipWidget = MenuScreen.CreateTooltipWidget("PlayerTooltip");
            var progressLabelWidget = MenuScreen.CreateMenuLabelWidget("Progress");
            var progressTooltipWidget = CreateProgressTooltipWidget();
            var innLabelWidget = MenuScreen.CreateMenuLabelWidget("Inn");
            var innTooltoipWidget = CreateInnTooltipWidget();
            var backLabelWidget = MenuScreen.CreateMenuLabelWidget("Back", Back);
            var backTooltipWidget = MenuScreen.CreateTooltipWidget("HelpBackTooltip");

            var menuListWidget = MenuScreen.CreateMenuListWidget();
            // The order of these Add calls is the order of the entries, and each label is paired
            // with its tooltip through PreparePageBSwapperWidget.
            menuListWidget.Add(PreparePageBSwapperWidget(dungeonLabelWidget, dungeonTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(playerLabelWidget, playerTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(progressLabelWidget, progressTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(innLabelWidget, innTooltoipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(backLabelWidget, backTooltipWidget));
            menuListWidget.FocusedWidgetDecorator = MenuScreen.CreateMenuFocusedWidgetDecorator();
            // Initial focus starts on Back, the last entry.
            backLabelWidget.RequestFocus();

            BookWidget.PageA.Add(menuListWidget);

            // Setup hierarchy
            rootWidget.Add(BookWidget);
            rootWidget.Add(CreateBackInputWidget());

            // Setup screen
            rootWidget.RefreshLayout();
            // The tree was laid out once just above, after every child was added; the same object
            // becomes the widget, drawable and updateable root.
            Widget newRootWidget = rootWidget;
            RootWidget = newRootWidget;
            Widget newRootDrawable = newRootWidget;
            RootDrawable = newRootDrawable;
            RootUpdateable = newRootDrawable;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Three horizontal rows stacked 6 pixels apart, holding two, two and one cells. With cells
        /// 49 pixels wide, each two-cell row spans at least 98 pixels.
        /// </summary>
        private Widget CreateInnTooltipWidget()
        {
            var roomListWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.Center,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 6
            };

            var mainFloorListWidget = CreateInnSpriteTooltipListWidget();
            mainFloorListWidget.Add(CreateInnSpriteTooltipWidget("TrapDoor", "HelpInnStart"));
            mainFloorListWidget.Add(CreateInnSpriteTooltipWidget("BookShelf1", "HelpInnOptions"));

            var secondFloorListWidget = CreateInnSpriteTooltipListWidget();
            secondFloorListWidget.Add(CreateInnSpriteTooltipWidget("OldGuy", "HelpInnStory"));
            secondFloorListWidget.Add(CreateInnSpriteTooltipWidget("DrunkGuy", "HelpInnCredits"));

            var basementListWidget = CreateInnSpriteTooltipListWidget();
            basementListWidget.Add(CreateInnSpriteTooltipWidget("Exit", "HelpInnExit"));

            roomListWidget.Add(mainFloorListWidget);
            roomListWidget.Add(secondFloorListWidget);
            roomListWidget.Add(basementListWidget);
            return roomListWidget;
        }

        /// <summary>
        /// Uses the same three-row layout as the inn tooltip, but every row has two cells and the
        /// rows are 8 pixels apart.
        /// </summary>
        private Widget CreateProgressTooltipWidget()
        {
            var roomListWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.Center,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 8
            };

            var mainFloorListWidget = CreateInnSpriteTooltipListWidget();
            mainFloorListWidget.Add(CreateInnSpriteTooltipWidget("BookShelf2", "HelpInnArtifacts"));
            mainFloorListWidget.Add(CreateInnSpriteTooltipWidget("BookShelf3", "HelpInnMonsters"));

            var secondFloorListWidget = CreateInnSpriteTooltipListWidget();
            secondFloorListWidget.Add(CreateInnSpriteTooltipWidget("Trophies", "HelpInnTrophies"));
            secondFloorListWidget.Add(CreateInnSpriteTooltipWidget("HallOfFame", "HelpInnHallOfFame"));

            var basementListWidget = CreateInnSpriteTooltipListWidget();
            basementListWidget.Add(CreateInnSpriteTooltipWidget("Statue", "HelpInnStatue"));
            basementListWidget.Add(CreateInnSpriteTooltipWidget("Treasury", "HelpInnTreasury"));

            roomListWidget.Add(mainFloorListWidget);
            roomListWidget.Add(secondFloorListWidget);
            roomListWidget.Add(basementListWidget);
            return roomListWidget;
        }

        /// <summary>
        /// The row container shared by both grids is horizontal, wraps its content in both
        /// directions and is centered at the top of its slot.
        /// </summary>
        private ListWidget CreateInnSpriteTooltipListWidget()
        {
            return new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal
            };
        }

        /// <summary>
        /// One grid cell: a vertical list of fixed width with wrapped height, holding the bordered
        /// sprite above its label with 1 pixel between them.
        /// </summary>
        private Widget CreateInnSpriteTooltipWidget(String spriteKey, String labelKey)
        {
            // 22 * 2 * 1 + 5 evaluates to 49 pixels.
            const int INN_SPRITE_TOOLTIP_WIDTH = 22 * 2 * 1 + 5;

            // Sprites and borders come from the inn sheet, not the general sprite sheet the
            // dungeon help uses. All three assets are requested again on every call.
            Asset<SpriteSheet> spriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.InnXml);
            Asset<Texture2D> borderTextureAsset = Assets.Load<Texture2D>(AssetPaths.Graphics.InnBordersPng);
            Asset<SpriteFont> fontAsset = Assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);

            var listWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(INN_SPRITE_TOOLTIP_WIDTH, 0),
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 1
            };
            var spriteWidget = new SpriteWidget(new BorderedSpriteComponent(spriteSheetAsset, borderTextureAsset, spriteKey))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter
            };
            // The label uses the menu's inactive font instance, and its text is looked up in
            // MenuLabels.resx by labelKey, so callers pass only the key.
            var textWidget = new TextWidget(new SpriteTextComponent(fontAsset, OverburdenedGame.MenuFontInactiveInstance))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter,
                Text = OverburdenedScreen.LoadLocalizedString(Assets, "MenuLabels.resx", labelKey)
            };
            listWidget.Add(spriteWidget);
            listWidget.Add(textWidget);
            return listWidget;
        }

        #endregion
    }
}
