/*
 * Builds the player help screen as a book: the left page holds a menu of five entries (Artifacts,
 * Health, Attributes, Story, Back), and each entry is paired with a tooltip widget through
 * PreparePageBSwapperWidget. OnEnter assembles the whole tree, and the private Create methods each
 * return one nested ListWidget tooltip built from sprite sheets, fonts and strings from
 * "MenuLabels.resx". Child widgets are created with AutoRefreshLayout off, and the root's single
 * RefreshLayout call runs once the tree is complete. The three static key tables are shared by the
 * tooltip builders and indexed by attribute value or item level.
 */
using Overburdened.Components;
using Overburdened.Widgets;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;
using SpriteFont = SolvaRel.Graphics.SpriteFont;

namespace Overburdened.Screens
{
    public class HelpPlayerMenuScreen : MenuScreen
    {
		/// <summary>
		/// Short attribute help keys use the "HelpAttribute" prefix and an empty suffix. Entries
		/// are looked up by (int)attributeType, so a key's position in this list must match the
		/// enum's numeric value.
		/// </summary>
		private static readonly ReadOnlyCollection<string> attributeHelpKeys = Enum<AttributeType>.GetNames("HelpAttribute", "");
		/// <summary>
		/// Same prefix with the "Detailed" suffix. These keys are localized and shown as the
		/// tiny-font second line of each attribute entry, indexed the same way as
		/// attributeHelpKeys.
		/// </summary>
		private static readonly ReadOnlyCollection<string> attributeHelpDetailKeys = Enum<AttributeType>.GetNames("HelpAttribute", "Detailed");
		/// <summary>
		/// Item level 0–3 maps to a key used as the sprite name in the items and widgets sheets and
		/// as a localization key. A level outside 0–3 makes the ReadOnlyCollection indexer throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static readonly ReadOnlyCollection<string> itemLevelKeys = new ReadOnlyCollection<string>(new[] { "Tragic", "Relic", "Magic", "Epic" });

		/// <summary>
		/// The full widget tree is rebuilt on every entry. Base setup runs first.
		/// </summary>
		protected override void OnEnter()
        {
            base.OnEnter();

            var rootWidget = CreateTitledFrameWidget();

			CreateBookHeaderWidget("HeaderHelpPlayer");
			var dreamlandLabelWidget = CreateMenuLabelWidget("Artifacts", null);
			var dreamlandTooltipWidget = CreateArtifactsTooltipWidget();
			var playerLabelWidget = CreateMenuLabelWidget("Health", null);
			var playerTooltipWidget = CreateHealthTooltipWidget();
			var downButtonLabelWidget = CreateMenuLabelWidget("Attributes", null);
			var downButtonTooltipWidget = CreateAttributesTooltipWidget();
			var jumpButtonLabelWidget = CreateMenuLabelWidget("Story", null);
			var jumpButtonTooltipWidget = CreateStoryTooltipWidget();
			// Only the Back entry gets an action. The other four labels pass null.
			var backButtonLabelWidget = CreateMenuLabelWidget("Back", Back);
			var backButtonTooltipWidget = CreateTooltipWidget("HelpPlayerBackTooltip");
			// The list takes all five label/tooltip pairs in display order, and that order is the
			// order of the menu.
			var backButtonWidget = CreateMenuListWidget();
			backButtonWidget.Add(PreparePageBSwapperWidget(dreamlandLabelWidget, dreamlandTooltipWidget));
			backButtonWidget.Add(PreparePageBSwapperWidget(playerLabelWidget, playerTooltipWidget));
			backButtonWidget.Add(PreparePageBSwapperWidget(downButtonLabelWidget, downButtonTooltipWidget));
			backButtonWidget.Add(PreparePageBSwapperWidget(jumpButtonLabelWidget, jumpButtonTooltipWidget));
			backButtonWidget.Add(PreparePageBSwapperWidget(backButtonLabelWidget, backButtonTooltipWidget));
			backButtonWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Initial focus goes to Back, the last of the five entries.
			backButtonLabelWidget.RequestFocus();
			
			BookWidget.PageA.Add(backButtonWidget);

			rootWidget.Add(BookWidget);
			rootWidget.Add(CreateBackInputWidget());

			// One layout pass over the finished tree replaces the per-child refreshes that
			// AutoRefreshLayout = false turned off.
			rootWidget.RefreshLayout();

			// All these variables are the same reference, so one widget acts as the screen's root
			// widget, drawable and updateable.
			var guiRootComponent = rootWidget;
			RootWidget = guiRootComponent;
			var rootComponent = guiRootComponent;
			var inputRootComponent = rootComponent;
			RootDrawable = rootComponent;
			RootUpdateable = inputRootComponent;
		}

		/// <summary>
		/// A 114-wide column whose height wraps its content. It stacks the power level legend, the
		/// comparison row and the slot text from top to bottom.
		/// </summary>
		private Widget CreateArtifactsTooltipWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				AbsoluteSize = new Size(114, 0),
				Alignment = Alignment.Center,
				Padding = Padding.ForTop(8),
				Orientation = ListWidgetOrientation.Vertical
			};
			tooltipWidget.Add(CreateArtifactsPowerLevelsTooltipWidget());
			tooltipWidget.Add(CreateArtifactsPowerComparisionWidget());
			tooltipWidget.Add(CreateArtifactSlotsTooltipWidget());
			return tooltipWidget;
		}

		private Widget CreateArtifactsPowerLevelsTooltipWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForBottomLeft(-14, 8),
				Orientation = ListWidgetOrientation.Vertical
			};

			// Levels are split over two rows. Indices 0 and 1 go to the first row and every later
			// index goes to the second, so four levels give two rows of two. Each level value from
			// the database also indexes itemLevelKeys.
			var descriptionListWidget = CreateArtifactsPowerLevelListWidget();
			var numberListWidget = CreateArtifactsPowerLevelListWidget();
			
			// The starting value never matters, because the loop picks the row on every pass.
			var listWidget = descriptionListWidget;
			var itemLevels = OverburdenedGame.ItemDatabase.ItemLevels;
			for (var i = 0; i < itemLevels.Count; i++)
			{
				listWidget = i < 2 ? descriptionListWidget : numberListWidget;
				listWidget.Add(CreateArtifactsPowerLevelWidget(itemLevels[i]));
			}

			// The caption is added before the two rows, so it sits above them.
			var textWidget = CreateMenuTextWidgetSmall("HelpArtifactPowerLevel", null);
			textWidget.Alignment = Alignment.TopCenter;
			textWidget.Padding = Padding.ForBottomRight(8, 4);
			tooltipWidget.Add(textWidget);

			tooltipWidget.Add(descriptionListWidget);
			tooltipWidget.Add(numberListWidget);

			return tooltipWidget;
		}

		private ListWidget CreateArtifactsPowerLevelListWidget()
		{
			// Each row is 98 wide with overlapping children placed 98 / 2 = 49 apart. Two entries
			// therefore share a row.
			const int scale = 98;

			return new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				AbsoluteSize = new Size(scale, 0),
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForVertical(-4, -3),
				Orientation = ListWidgetOrientation.Horizontal,
				ChildWidgetsOverlap = true,
				ChildWidgetDistance = scale / 2
			};
		}

		/// <summary>
		/// Builds one legend entry: the item icon with a border, followed by its localized name.
		/// Both are tinted with the same level color.
		/// </summary>
		private Widget CreateArtifactsPowerLevelWidget(int level)
		{
			var key = itemLevelKeys[level];
			var itemsSpriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml);
			var itemBordersTextureAsset = Assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
			var borderedSpriteComponent = new BorderedSpriteComponent(itemsSpriteSheetAsset, itemBordersTextureAsset, key)
			{
				BorderColor = OverburdenedGame.GetItemPowerLevelColor(level)
			};
			var spriteWidget = new SpriteWidget(borderedSpriteComponent)
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				Padding = new Padding(-4, -3, -4, -3)
			};

			var tinyFontAsset = Assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);
			var text = LoadLocalizedString(Assets, "MenuLabels.resx", key);
			var widget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, tinyFontAsset, text);
			widget.Padding = Padding.ForTop(4);
			widget.GraphicSprite.Instance = new Instance { Color = OverburdenedGame.GetItemPowerLevelColor(level) };
			
			var listWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.TopLeft,
				Orientation = ListWidgetOrientation.Horizontal
			};
			listWidget.Add(spriteWidget);
			listWidget.Add(widget);
			return listWidget;
		}

		/// <summary>
		/// Builds a horizontal row of level icons with a "&lt;" between neighbours. The continue
		/// skips the separator after the last icon, so four levels give seven children: icon &lt;
		/// icon &lt; icon &lt; icon.
		/// </summary>
		private Widget CreateArtifactsPowerComparisionWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForVertical(4, 4),
				Orientation = ListWidgetOrientation.Horizontal
			};
			var itemLevels = OverburdenedGame.ItemDatabase.ItemLevels;
			for (var i = 0; i < itemLevels.Count; i++)
			{
				tooltipWidget.Add(CreateArtifactPowerComparisonEntryWidget(itemLevels[i]));

                if (i >= itemLevels.Count - 1)
                    continue;

                var comparisonTextWidget = CreateInactiveTinyFontTextWidget("<");
                comparisonTextWidget.Padding = new Padding(2, 2, 4, 0);
				tooltipWidget.Add(comparisonTextWidget);
			}
			return tooltipWidget;
		}

		/// <summary>
		/// Takes its sprite from the widgets sheet under the same level key that the legend uses in
		/// the items sheet.
		/// </summary>
		private Widget CreateArtifactPowerComparisonEntryWidget(int level)
		{
			var widgetSpriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
			return new SpriteWidget(new SpriteComponent(widgetSpriteSheetAsset, itemLevelKeys[level]))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft
			};
		}

		private Widget CreateArtifactSlotsTooltipWidget()
		{
			var widget = CreateMenuTextWidgetSmall("HelpArtifactSlots", null, true);
			widget.Alignment = Alignment.TopCenter;
			return widget;
		}

		/// <summary>
		/// Lays out a health bar widget to the left of the health help text.
		/// </summary>
		private Widget CreateHealthTooltipWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.Center,
				Padding = Padding.ForRight(4),
				Orientation = ListWidgetOrientation.Horizontal
			};
			// A negative top padding shifts the bar up relative to the text beside it.
			var hearthWidget = new HelpHealthBarWidget(Assets)
			{
				Padding = Padding.ForTopRight(-4, 48)
			};
			tooltipWidget.Add(hearthWidget);
			tooltipWidget.Add(CreateMenuTextWidgetSmall("HelpHealth", null));
			return tooltipWidget;
		}

		private Widget CreateAttributesTooltipWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				AbsoluteSize = new Size(114, 0),
				Alignment = Alignment.Center,
				Padding = Padding.ForBottomLeft(8, 4),
				Orientation = ListWidgetOrientation.Vertical
			};
			// Adds one entry per attribute value in the order GetValues returns them.
			var attributeTypes = Enum<AttributeType>.GetValues();
			for (var i = 0; i < attributeTypes.Count; i++)
				tooltipWidget.Add(CreateAttributeTooltipEntryWidget(attributeTypes[i]));
			return tooltipWidget;
		}

		/// <summary>
		/// Builds one row: the attribute's icon next to a vertical pair of texts, the short help
		/// line above and the dim tiny-font detail below.
		/// </summary>
		private Widget CreateAttributeTooltipEntryWidget(AttributeType attributeType)
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				AbsoluteSize = new Size(114, 0),
				Alignment = Alignment.TopLeft,
				Orientation = ListWidgetOrientation.Horizontal,
				ChildWidgetDistance = 2
			};

			var widgetSpriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
			// The icon key is read from AttributeWidget.IconSpriteKeys at the enum's numeric
			// value, like the help key tables.
			var spriteWidget = new SpriteWidget(new SpriteComponent(widgetSpriteSheetAsset, AttributeWidget.IconSpriteKeys[(int)attributeType]))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft
			};

			var textTooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.TopLeft,
				Padding = Padding.ForTop(2),
				Orientation = ListWidgetOrientation.Vertical
			};
			textTooltipWidget.Add(CreateMenuTextWidgetSmall(attributeHelpKeys[(int)attributeType], null));
			// The detail text is localized here and then passed as plain text. The short line, by
			// contrast, goes to CreateMenuTextWidgetSmall as a key.
			var detailText = LoadLocalizedString(Assets, "MenuLabels.resx", attributeHelpDetailKeys[(int)attributeType]);
			var detailWidget = CreateInactiveTinyFontTextWidget(detailText);
			detailWidget.Padding = Padding.ForTopLeft(-1, 2);
			textTooltipWidget.Add(detailWidget);

			tooltipWidget.Add(spriteWidget);
			tooltipWidget.Add(textTooltipWidget);
			return tooltipWidget;
		}

		/// <summary>
		/// Shared helper for tiny-font text drawn with the inactive menu font instance. It is used
		/// for the "&lt;" separators and the attribute detail lines.
		/// </summary>
		private Widget CreateInactiveTinyFontTextWidget(string text)
		{
			var tinyFontAsset = Assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);
			var widget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, tinyFontAsset, text);
			widget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
			return widget;
		}

		/// <summary>
		/// The story tooltip is a sprite centred above a localized paragraph, inside a column 114
		/// wide.
		/// </summary>
		private Widget CreateStoryTooltipWidget()
		{
			var tooltipWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				AbsoluteSize = new Size(114, 0),
				Alignment = Alignment.Center,
				Padding = Padding.ForTopLeft(12, 4),
				Orientation = ListWidgetOrientation.Vertical
			};

			var spriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
			tooltipWidget.Add(new SpriteWidget(new SpriteComponent(spriteSheetAsset, "PlayerSwordInScabbard"))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForBottomLeft(-12, 12)
			});

			// The text component gets the same 114 width as the column, so the story paragraph
			// stays inside the tooltip's fixed width.
			var detailWidget = new TextWidget(new ConstrainedSpriteTextComponent(OverburdenedGame.DefaultFont, 114, OverburdenedGame.MenuFontInstance))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				Text = LoadLocalizedString(Assets, "MenuLabels.resx", "HelpPlayerStoryTooltip")
			};
			tooltipWidget.Add(detailWidget);
			
			return tooltipWidget;
		}
    }
}
