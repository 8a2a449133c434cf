/*
 * Builds the dungeon help page as a menu of four entries. Each entry pairs a label widget with a
 * tooltip widget, and the menu sits on the book's first page inside a titled frame. The Chests,
 * Pickups and Monsters tooltips are built by hand from sprite-sheet sprites and localized text
 * keys. Back has a plain text tooltip and is the only entry with an action. OnEnter builds the
 * whole tree, refreshes its layout once and installs it as the screen's root.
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
    /// Keeps no fields of its own; every widget is created again each time OnEnter runs.
    /// </summary>
    public class HelpDungeonMenuScreen : MenuScreen
    {
        protected override void OnEnter()
        {
            base.OnEnter();

            // Create widgets
            var rootWidget = MenuScreen.CreateTitledFrameWidget();
            CreateBookHeaderWidget("HeaderHelpDungeon");

            // Chests, Pickups and Monsters are created without an action callback; only the Back
            // label is given one, the Back method.
            var chestsLabelWidget = MenuScreen.CreateMenuLabelWidget("Chests");
            var chestsTooltipWidget = CreateChestsTooltipWidget();
            var pickupsLabelWidget = MenuScreen.CreateMenuLabelWidget("Pickups");
            var pickupsTooltipWidget = CreatePickupsTooltipWidget();
            var monstersLabelWidget = MenuScreen.CreateMenuLabelWidget("Monsters");
            var monstersTooltipWidget = CreateMonstersTooltipWidget();
            var backLabelWidget = MenuScreen.CreateMenuLabelWidget("Back", Back);
            var backTooltipWidget = MenuScreen.CreateTooltipWidget("HelpDungeonBackTooltip");

            var menuListWidget = MenuScreen.CreateMenuListWidget();
            // Each label is paired with its tooltip through PreparePageBSwapperWidget, and the
            // order of these Add calls sets the order of the entries, with Back last.
            menuListWidget.Add(PreparePageBSwapperWidget(chestsLabelWidget, chestsTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(pickupsLabelWidget, pickupsTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(monstersLabelWidget, monstersTooltipWidget));
            menuListWidget.Add(PreparePageBSwapperWidget(backLabelWidget, backTooltipWidget));
            menuListWidget.FocusedWidgetDecorator = MenuScreen.CreateMenuFocusedWidgetDecorator();
            // Initial focus starts on Back, the last entry, not on the first topic.
            backLabelWidget.RequestFocus();

            BookWidget.PageA.Add(menuListWidget);

            // Setup hierarchy
            rootWidget.Add(BookWidget);
            rootWidget.Add(CreateBackInputWidget());

            // Setup screen
            rootWidget.RefreshLayout();
            // Every child here was built with AutoRefreshLayout off, and layout was refreshed once
            // from the root after assembly. That single root object now serves as the screen's
            // widget, drawable and updateable root.
            Widget newRootWidget = rootWidget;
            RootWidget = newRootWidget;
            Widget newRootDrawable = newRootWidget;
            RootDrawable = newRootDrawable;
            RootUpdateable = newRootDrawable;
        }

        #region Private Methods

        /// <summary>
        /// The tooltip is a wrap-content composite holding three things: a 114-pixel-wide list of
        /// three entries spaced 4 pixels apart, a Cost sprite and a "75" label. All three entry
        /// sprites use ChestComponent.BorderColor.
        /// </summary>
        private Widget CreateChestsTooltipWidget()
        {
            var rootWidget = new CompositeWidget()
            {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.Center,
                Padding = Padding.ForBottom(4)
            };

            var entriesListWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(114, 0),
                Alignment = Alignment.TopLeft,
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 4,
            };
            Color internalBorderColor = ChestComponent.BorderColor;
            entriesListWidget.Add(CreateSimpleTooltipEntryWidget("ChestSmall", "HelpChestsTooltip1", internalBorderColor));
            entriesListWidget.Add(CreateSimpleTooltipEntryWidget("ChestOpen", "HelpChestsTooltip2", internalBorderColor));

            Asset<SpriteSheet> spriteSheet = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
            Asset<Texture2D> borderTexture = Assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng);

            // The third entry is built by hand instead of by sprite key so its SpriteWidget can
            // take an 8-pixel top padding; it keeps the same chest border color.
            entriesListWidget.Add(CreateSimpleTooltipEntryWidget(new SpriteWidget(new BorderedSpriteComponent(spriteSheet, borderTexture, "ChestSilver") { BorderColor = internalBorderColor })
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForTop(8)
            }, "HelpChestsTooltip3"));

            rootWidget.Add(entriesListWidget);
            // The Cost sprite and the text below are both aligned TopLeft and placed only by
            // padding. The sprite sits at left 92, top 14, and the text at left 80, top 11, which
            // is 12 pixels left of and 3 above the sprite.
            rootWidget.Add(new SpriteWidget(new SpriteComponent(spriteSheet, "Cost"))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForTopLeft(92, 14)
            });

            Asset<SpriteFont> tinyFontAsset = Assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);
            // The literal "75" is drawn in the tiny font with CostComponent.CostExpensiveColor and
            // is not read from a localization key.
            rootWidget.Add(new TextWidget(new SpriteTextComponent(tinyFontAsset, "75",
                new Instance()
                {
                    Color = CostComponent.CostExpensiveColor
                }))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                Padding = Padding.ForTopLeft(80, 11),
            });

            return rootWidget;
        }

        /// <summary>
        /// A vertical list fixed at 114 pixels wide with wrapped height. Unlike the chest and
        /// monster lists it sets no ChildWidgetDistance.
        /// </summary>
        private Widget CreatePickupsTooltipWidget()
        {
            var rootWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(114, 0),
                Alignment = Alignment.Center,
                Padding = Padding.ForBottom(4),
                Orientation = ListWidgetOrientation.Vertical
            };
            rootWidget.Add(CreateSimpleTooltipEntryWidget("Sack", "HelpPickupTooltip1"));

            Asset<SpriteSheet> spriteSheet = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
            Asset<Texture2D> borderTexture = Assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng);
            // This entry shows a SpriteCycleWidget given five pickup sprite keys under a single
            // label key, instead of one sprite.
            rootWidget.Add(CreateSimpleTooltipEntryWidget(
                new SpriteCycleWidget(spriteSheet, borderTexture, new String[] { "PickupAttack", "PickupDefense", "PickupVitality", "PickupSpeed", "PickupLuck" }),
                "HelpPickupTooltip2"));

            rootWidget.Add(CreateSimpleTooltipEntryWidget("HealthPotion", "HelpPickupTooltip3"));
            rootWidget.Add(CreateSimpleTooltipEntryWidget("Poison", "HelpPickupTooltip4"));
            rootWidget.Add(CreateSimpleTooltipEntryWidget("DustyItem", "HelpPickupTooltip5"));
            return rootWidget;
        }

        /// <summary>
        /// Same 114-wide vertical list with 4-pixel spacing as the chest entries, with all three
        /// monster sprites bordered in MonsterDescriptor.DefaultBorderColor.
        /// </summary>
        private Widget CreateMonstersTooltipWidget()
        {
            var rootWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(114, 0),
                Alignment = Alignment.Center,
                Padding = Padding.ForBottom(4),
                Orientation = ListWidgetOrientation.Vertical,
                ChildWidgetDistance = 4,
            };
            Color internalBorderColor = MonsterDescriptor.DefaultBorderColor;
            rootWidget.Add(CreateSimpleTooltipEntryWidget("Monster1", "HelpMonstersTooltip1", internalBorderColor));
            rootWidget.Add(CreateSimpleTooltipEntryWidget("Monster2Dead", "HelpMonstersTooltip2", internalBorderColor));
            rootWidget.Add(CreateSimpleTooltipEntryWidget("Monster3", "HelpMonstersTooltip3", internalBorderColor));
            return rootWidget;
        }

        /// <summary>
        /// Supplies Color.White as the border color for entries that need no tinted border, as the
        /// pickup entries do.
        /// </summary>
        private Widget CreateSimpleTooltipEntryWidget(String spriteKey, String labelKey)
        {
            return CreateSimpleTooltipEntryWidget(spriteKey, labelKey, Color.White);
        }

        #endregion
    }
}
