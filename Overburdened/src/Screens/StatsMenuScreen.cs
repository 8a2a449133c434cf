/*
 * Builds the statistics book screen from a PlayerStatistics value that must be assigned before the
 * screen is entered. OnEnter creates a menu of five labels in this order: Inventory, Attributes,
 * General, Story and Back. Each label is paired with a tooltip widget through
 * PreparePageBSwapperWidget. The tooltips are built once on entry from Statistics, an inventory
 * filled from it, and a pickup database. The inventory is handed on when the Inventory entry opens
 * the InventoryMenu screen. OnExit drops all three references, so each entry starts from freshly
 * supplied statistics.
 */
using System.Collections.ObjectModel;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;
using Overburdened.Widgets;

namespace Overburdened.Screens {
	public class StatsMenuScreen : MenuScreen {
		/// <summary>
		/// Read throughout OnEnter and the tooltip builders, then set to null by OnExit, so callers
		/// must assign it again before every entry.
		/// </summary>
		public PlayerStatistics Statistics { get; set; }
		InventoryComponent Inventory { get; set; }
		PickupDatabase PickupDatabase { get; set; }

		/// <summary>
		/// Indexed by casting an AttributeType to int in CreateAttributeTooltipEntryWidget, so a
		/// lookup only lands on the right key when the enum's values match their positions in this
		/// collection.
		/// </summary>
		private static readonly ReadOnlyCollection<string> attributeHelpKeys = Enum<AttributeType>.GetNames("HelpAttribute", "");

		protected override void OnEnter() {
			base.OnEnter();

			// A new inventory is built on every entry and filled from the statistics. It is kept
			// in a property so EnterInventory can pass this same instance to the inventory screen.
			Inventory = new InventoryComponent(OverburdenedGame.ItemDatabase);
			Statistics.FillInventory(Inventory);

			// Needed only to resolve Statistics.KilledByPickup to a sprite in
			// CreateEndingTooltipWidget.
			PickupDatabase = new PickupDatabase(Assets);

		    CompositeWidget titleFrameWidget = CreateTitledFrameWidget();

		    var headerWidget = CreateBookHeaderWidget("HeaderStats");

			TextWidget inventoryLabelWidget = CreateMenuLabelWidget("Inventory", EnterInventory);
			TextWidget inventoryTooltipWidget = CreateTooltipWidget("StatsInventoryTooltip");

			TextWidget attributesLabelWidget = CreateMenuLabelWidget("Attributes");
			Widget attributesTooltopWidget = CreateAttributesTooltipWidget();

			TextWidget generalLabelWidget = CreateMenuLabelWidget("General");
			Widget generalTooltipWidget = CreateGeneralTooltipWidget();

			TextWidget storyLabelWidget = CreateMenuLabelWidget("Story");
			Widget storyTooltipWidget = CreateStoryTooltipWidget();

			TextWidget backLabelWidget = CreateMenuLabelWidget("Back", Back);
			TextWidget backTooltipWidget = CreateTooltipWidget("StatsBackTooltip");

			// The order of the Add calls below sets the order of the menu entries. Each label
			// travels with its own tooltip widget.
			ListWidget menuList = CreateMenuListWidget();
			menuList.Add(PreparePageBSwapperWidget(inventoryLabelWidget, inventoryTooltipWidget));
			menuList.Add(PreparePageBSwapperWidget(attributesLabelWidget, attributesTooltopWidget));
			menuList.Add(PreparePageBSwapperWidget(generalLabelWidget, generalTooltipWidget));
			menuList.Add(PreparePageBSwapperWidget(storyLabelWidget, storyTooltipWidget));
			menuList.Add(PreparePageBSwapperWidget(backLabelWidget, backTooltipWidget));
			menuList.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Focus starts on Back, so confirming right away leaves the screen.
			backLabelWidget.RequestFocus();

			BookWidget.PageA.Add(menuList);

			titleFrameWidget.Add(BookWidget);
            titleFrameWidget.Add(menuList);
            titleFrameWidget.Add(CreateBackInputWidget());

            // The child widgets built here set AutoRefreshLayout to false, so this single refresh
            // after every child is added is what lays them out.
            titleFrameWidget.RefreshLayout();

			// The same frame widget serves as the root for layout, drawing and updates.
			RootWidget = titleFrameWidget;
			RootDrawable = titleFrameWidget;
			RootUpdateable = titleFrameWidget;
		}

	    /// <summary>
	    /// The list is a fixed 114 units wide and grows in height with its rows. It holds one row
	    /// per AttributeType value, in the order GetValues returns them.
	    /// </summary>
	    private Widget CreateAttributesTooltipWidget() {
			ListWidget attributesList = new ListWidget() {
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(114, 0),
                Alignment = Alignment.Center,
                Padding = Padding.ForBottom(4),
                Orientation = ListWidgetOrientation.Vertical,
			};
			ReadOnlyCollection<AttributeType> values = Enum<AttributeType>.GetValues();
			for(int i = 0; i < values.Count; i++)
				attributesList.Add(CreateAttributeTooltipEntryWidget(values[i]));
			return attributesList;
		}

		/// <summary>
		/// Each row holds the attribute's icon on the left, its localized help label and its
		/// current value on the right. The icon key is taken from AttributeWidget.IconSpriteKeys by
		/// the enum's int value.
		/// </summary>
		private Widget CreateAttributeTooltipEntryWidget(AttributeType attributeType) {
			ListWidget attributeList = CreateTooltipEntryListWidget();
			attributeList.MeasureTypes = new MeasureTypes(MeasureType.WrapContent, MeasureType.WrapContent);

			Asset<SpriteSheet> spritesAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml, false);
			var iconWidget = new SpriteWidget(new SpriteComponent(spritesAsset, AttributeWidget.IconSpriteKeys[(int)attributeType])) {
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				Padding = Padding.ForLeft(4),
			};

            TextWidget labelWidget = CreateMenuTextWidgetSmall(attributeHelpKeys[(int)attributeType]);
			labelWidget.Padding = Padding.ForTopLeft(4, 4);

			int attributeValue = Statistics.GetAttributeValue(attributeType);
			TextWidget valueWidget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, attributeValue.ToString());
            valueWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
			valueWidget.Alignment = Alignment.TopRight;
			valueWidget.Padding = Padding.ForTopRight(4, 12);

			attributeList.Add(iconWidget);
			attributeList.Add(labelWidget);
			attributeList.Add(valueWidget);

			return attributeList;
		}

	    /// <summary>
	    /// There are five fixed rows: gold, pickups, chests, kills and money spent. Only the chest
	    /// and kill rows take a border colour from the named colour table; the others use white.
	    /// </summary>
	    private Widget CreateGeneralTooltipWidget() {
			ListWidget generalList = new ListWidget() {
                AutoRefreshLayout = false,
                MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize = new Size(114, 0),
                Alignment = Alignment.Center,
                Padding = Padding.ForBottom(4),
                Orientation = ListWidgetOrientation.Vertical,
            };
			generalList.Add(CreateGeneralTooltipEntryWidget("Sack", "StatsGoldTooltip", Color.White, Statistics.Gold));
			generalList.Add(CreateGeneralTooltipEntryWidget("HealthPotion", "StatsPickupsTooltip", Color.White, Statistics.Pickups));
			generalList.Add(CreateGeneralTooltipEntryWidget("ChestSmall", "StatsChestsTooltip", OverburdenedGame.Colors.Value["BorderChest"], Statistics.Chests));
			generalList.Add(CreateGeneralTooltipEntryWidget("Monster1", "StatsKillsTooltip", OverburdenedGame.Colors.Value["BorderMonster"], Statistics.Kills));
			generalList.Add(CreateGeneralTooltipEntryWidget("ShopKeeper", "StatsSpentTooltip", Color.White, Statistics.Spent));
			return generalList;
		}

		/// <summary>
		/// The row layout matches the attribute rows. The icon here is a bordered sprite from the
		/// sprites sheet, and its border is tinted with borderColor.
		/// </summary>
		private Widget CreateGeneralTooltipEntryWidget(string spriteKey, string labelKey, Color borderColor, int value) {
			ListWidget attributeList = CreateTooltipEntryListWidget();
			attributeList.MeasureTypes = new MeasureTypes(MeasureType.WrapContent, MeasureType.WrapContent);

			Asset<SpriteSheet> spritesAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml, false);
			Asset<Texture2D> bordersAsset = Assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng, false);
			var spriteComponent = new BorderedSpriteComponent(spritesAsset, bordersAsset, spriteKey);
			spriteComponent.BorderColor = borderColor;
			var iconWidget = new SpriteWidget(spriteComponent) {
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				Padding = Padding.ForLeft(4),
			};

			TextWidget labelWidget = CreateMenuTextWidgetSmall(labelKey);
			labelWidget.Padding = Padding.ForTopLeft(4, 4);

			TextWidget valueWidget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, value.ToString());
			valueWidget.Alignment = Alignment.TopRight;
			valueWidget.Padding = Padding.ForTopRight(4, 12);
			valueWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;

			attributeList.Add(iconWidget);
			attributeList.Add(labelWidget);
			attributeList.Add(valueWidget);

			return attributeList;
		}

		/// <summary>
		/// Three sections are stacked in order: level reached, ending, then mode. The ending and
		/// mode builders may add nothing, leaving only the reached heading.
		/// </summary>
		private Widget CreateStoryTooltipWidget() {
			ListWidget storyList = new ListWidget() {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.Center,
				Padding = Padding.ForBottomLeft(8, 4),
				Orientation = ListWidgetOrientation.Vertical,
			};
			CreateLevelInfoTooltipWidget(storyList);
			CreateEndingTooltipWidget(storyList);
			CreateModeTooltipWidget(storyList);
			return storyList;
		}

		private void CreateLevelInfoTooltipWidget(ListWidget storyListWidget) {
            storyListWidget.Add(CreateAlignedTooltipTextWidget("ReachedTooltip", Alignment.TopCenter));
			// When ReachedId is null or blank, only the heading is shown.
			string key = Statistics.ReachedId;
			if(string.IsNullOrWhiteSpace(key) == false) {
				// The localized text is used as a format string with ReachedIndex as its argument.
				// For example, "Floor {0}" with index 3 becomes "Floor 3". A blank text skips the
				// line entirely.
				string nameFormat = LoadLocalizedString(Assets, "Levels.resx", key);
				if(string.IsNullOrWhiteSpace(nameFormat) == false) {
					string name = string.Format(nameFormat, Statistics.ReachedIndex);
					var reachedTextWidget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.TitleFont, name, null, true);
					reachedTextWidget.Alignment = Alignment.TopCenter;
					reachedTextWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
					storyListWidget.Add(reachedTextWidget);
				}
			}
		}

		private void CreateEndingTooltipWidget(ListWidget storyListWidget) {
			// The ending cases are checked in priority order: survived, killed by a monster,
			// killed by a pickup. At most one row is added, and none when every case fails.
			if(Statistics.WasAlive) {
				var choiceListWidget = CreateSeparatorTooltopListWithTextWidget("ChoiceTooltip");
				// A right choice shows the sheathed sword with a white border; otherwise the boss
				// is shown with the monster border colour.
				if(Statistics.RightChoice)
					choiceListWidget.Add(CreateTooltipSpriteWidget("PlayerSwordInScabbard", Color.White));
				else
					choiceListWidget.Add(CreateTooltipSpriteWidget("Boss", OverburdenedGame.Colors.Value["BorderMonster"]));
				storyListWidget.Add(choiceListWidget);
			} else if(Statistics.KilledByMonster != null) {
				var killedByListWidget = CreateSeparatorTooltopListWithTextWidget("KilledByTooltip");
				MonsterDescriptor monster = OverburdenedGame.MonsterDatabase.IndexingByName[Statistics.KilledByMonster];
				// When the name lookup gives null, the "killed by" heading is still added, just
				// without an icon.
				if(monster != null)
					killedByListWidget.Add(CreateTooltipSpriteWidget(monster.Sprite, OverburdenedGame.Colors.Value["BorderMonster"]));
				storyListWidget.Add(killedByListWidget);
			} else if(Statistics.KilledByPickup != null) {
				var killedByListWidget = CreateSeparatorTooltopListWithTextWidget("KilledByTooltip");
				PickupDescriptor pickup = PickupDatabase.IndexingByName[Statistics.KilledByPickup];
				if(pickup != null)
					killedByListWidget.Add(CreateTooltipSpriteWidget(pickup.Sprite, Color.White));
				storyListWidget.Add(killedByListWidget);
			}
		}

		private void CreateModeTooltipWidget(ListWidget storyListWidget) {
			// Normal mode adds no row. Nightmare and treasury can both add an icon to the same
			// row. If neither flag is set, the row shows only its heading.
			if(!Statistics.WasNormalMode) {
				var modeListWidget = CreateSeparatorTooltopListWithTextWidget("ModeTooltip");
				if(Statistics.WasNightmare)
					modeListWidget.Add(CreateTooltipInnSpriteWidget("StatueTriggered", Alignment.TopLeft));
				if(Statistics.WasTreasury)
					modeListWidget.Add(CreateTooltipInnSpriteWidget("Treasury", Alignment.TopLeft));
				storyListWidget.Add(modeListWidget);
			}
		}

		/// <summary>
		/// The row is horizontal with the heading text first. Callers append icons after it, spaced
		/// 4 units apart.
		/// </summary>
		private ListWidget CreateSeparatorTooltopListWithTextWidget(string key) {
			ListWidget list = CreateSeparatorTooltopListWidget();
			list.Add(CreateAlignedTooltipTextWidget(key, Alignment.CenterLeft));
			return list;
		}

		private ListWidget CreateSeparatorTooltopListWidget() {
            var widget = new ListWidget {
                AutoRefreshLayout = false,
                MeasureTypes = MeasureTypes.WrapContent,
                Alignment = Alignment.TopCenter,
                Padding = Padding.ForTop(4),
                Orientation = ListWidgetOrientation.Horizontal,
                ChildWidgetDistance = 4,
            };
            return widget;
		}

		private Widget CreateAlignedTooltipTextWidget(string key, Alignment alignment) {
			TextWidget labelWidget = CreateMenuTextWidgetSmall(key);
			labelWidget.Alignment = alignment;
			return labelWidget;
		}

		/// <summary>
		/// Both assets are loaded with the same arguments as in CreateGeneralTooltipEntryWidget.
		/// The resulting sprite is centred at the top of its cell.
		/// </summary>
		private Widget CreateTooltipSpriteWidget(string spriteKey, Color borderColor) {
			Asset<SpriteSheet> spritesAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml, false);
			Asset<Texture2D> bordersAsset = Assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng, false);
			var spriteComponent = new BorderedSpriteComponent(spritesAsset, bordersAsset, spriteKey);
			spriteComponent.BorderColor = borderColor;
			return new SpriteWidget(spriteComponent) {
				AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter,
			};
		}

		/// <summary>
		/// The inventory screen's Inventory is set before EnterSubMenu switches to it, so that
		/// screen shows the items filled in OnEnter. The return value of EnterSubMenu is passed
		/// back to the menu label.
		/// </summary>
		private bool EnterInventory() {
			var subWorld = ScreenManager.GetStateValue("InventoryMenu") as InventoryMenuScreen;
			subWorld.Inventory = Inventory;
			return EnterSubMenu("InventoryMenu");
		}

		/// <summary>
		/// References are cleared before the base exit runs, so a later entry cannot reuse stale
		/// statistics, inventory or pickup data.
		/// </summary>
		protected override void OnExit() {
			Statistics = null;
			Inventory = null;
			PickupDatabase = null;
			base.OnExit();
		}
	}
}
