/*
 * Builds the start menu: Normal and Nightmare under a Difficulty heading, a Treasury toggle under
 * a Variant heading, then Back. Nightmare and Treasury become selectable only when StatueComponent
 * and TreasuryComponent report them unlocked. Otherwise they are drawn in the inactive font with a
 * "not unlocked" tooltip. The Treasury toggle is kept in a property from OnEnter until StartGame
 * reads it and is cleared in OnExit. StartGame pops screens back to "InnPlay", sets hard mode on
 * its statue and enters either the treasury or the dungeon.
 */
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Components;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
	public class StartMenuScreen : MenuScreen
	{
		private static Padding EntryLeftPadding = Padding.ForLeft(8);
		/// <summary>
		/// Shares the left inset of 8 so every entry lines up. The extra top gap of 13 is used on
		/// Normal and Treasury, the first entry under each heading.
		/// </summary>
		private static Padding EntryTopLeftPadding = Padding.ForTopLeft(13, EntryLeftPadding.Left);
		/// <summary>
		/// Counts Normal and Nightmare, and feeds the Variant heading offset below.
		/// </summary>
		private const int DifficultyEntries = 2;

		protected override void OnEnter()
		{
			base.OnEnter();
			var rootLayout = CreateTitledFrameWidget();
			CreateBookHeaderWidget("HeaderStart");

			var normalLabelWidget = CreateMenuLabelWidget("Normal", StartGameNormal);
			normalLabelWidget.Padding = EntryTopLeftPadding;
			var normalTooltipWidget = CreateSpriteTextTooltipWidget("TrapDoor", "NormalTooltip");
			var menuWidgets = CreateMenuListWidget();
			menuWidgets.ChildWidgetDistance = 2;
			menuWidgets.Alignment = Alignment.TopLeft;
			menuWidgets.Add(PreparePageBSwapperWidget(normalLabelWidget, normalTooltipWidget));
			menuWidgets.Add(CreateNightmareWidget());
			menuWidgets.Add(CreateTreasuryToggleWidget());
			menuWidgets.Add(CreateBackEntryWidget());
			menuWidgets.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();

			var startContent = new CompositeWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.Center
			};
			startContent.Add(CreateCategorySeparatorWidget("Difficulty", Padding.None));
			// Offset worked through: 13 * (2 + 1) + 2 = 41, pushing the Variant heading below the
			// Difficulty heading and its two entries.
			startContent.Add(CreateCategorySeparatorWidget("Variant", Padding.ForTop(EntryTopLeftPadding.Top * (DifficultyEntries + 1) + 2)));
			startContent.Add(menuWidgets);
			normalLabelWidget.RequestFocus();

			BookWidget.PageA.Add(startContent);
			rootLayout.Add(BookWidget);
			rootLayout.Add(menuWidgets);
			rootLayout.Add(CreateBackInputWidget(null));
			rootLayout.RefreshLayout();
			RootWidget = rootLayout;
			RootDrawable = RootUpdateable = rootLayout;
		}

		private Widget CreateNightmareWidget()
		{
			Widget nightmareLabelWidget, nightmareTooltipWidget;
			// Both branches end with the same left padding and page-B pairing, so only the action,
			// font and tooltip differ.
			if (StatueComponent.IsUnlocked())
			{
				nightmareLabelWidget = CreateMenuLabelWidget("Nightmare", StartGameNightmare);
				nightmareTooltipWidget = CreateSpriteTextTooltipWidget("StatueTriggered", "NightmareTooltip");
			}
			else
			{
				// Created without a select action and in the inactive font, so a locked Nightmare
				// cannot start a game.
				var textWidget = CreateMenuLabelWidget("Nightmare");
				textWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
				nightmareLabelWidget = textWidget;
				nightmareTooltipWidget = CreateSpriteTextTooltipWidget("StatueTriggered", "NightmareNotUnlockedTooltip");
			}
			nightmareLabelWidget.Padding = EntryLeftPadding;
			return PreparePageBSwapperWidget(nightmareLabelWidget, nightmareTooltipWidget);
		}

		private Widget CreateTreasuryToggleWidget()
		{
			if (TreasuryComponent.IsUnlocked())
			{
				// Unlike the other entries, the toggle is not wrapped by
				// PreparePageBSwapperWidget, so its focus handlers show and clear page B
				// themselves. Select flips IsToggled and returns true. The flag starts off on each
				// visit.
				TreasuryToggleWidget = new ToggleableMenuTextWidget("Treasury");
				TreasuryToggleWidget.IsToggled = false;
				TreasuryToggleWidget.Padding = EntryTopLeftPadding;
				TreasuryToggleWidget.Select = () =>
				{
					TreasuryToggleWidget.IsToggled = !TreasuryToggleWidget.IsToggled;
					return true;
				};
				TreasuryTooltipWidget = CreateSpriteTextTooltipWidget("Treasury", "TreasuryTooltip");
				TreasuryToggleWidget.FocusReceived = RefreshTreasuryTooltip;
				TreasuryToggleWidget.FocusLost = () => BookWidget.PageB.Clear();
				return TreasuryToggleWidget;
			}
			else
			{
				// Locked path: the label has no action and the property stays null, so StartGame
				// treats the treasury as off.
				var labelWidget = CreateMenuLabelWidget("Treasury");
				labelWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
				labelWidget.Padding = EntryTopLeftPadding;
				var tooltipWidget = CreateSpriteTextTooltipWidget("Treasury", "TreasuryNotUnlockedTooltip");
				return PreparePageBSwapperWidget(labelWidget, tooltipWidget);
			}
		}

		/// <summary>
		/// Clearing first leaves only this tooltip on page B, and the refresh lays it out after the
		/// swap.
		/// </summary>
		private void RefreshTreasuryTooltip()
		{
			BookWidget.PageB.Clear();
			BookWidget.PageB.Add(TreasuryTooltipWidget);
			BookWidget.PageB.RefreshLayout();
		}

		private ToggleableMenuTextWidget TreasuryToggleWidget { get; set; }
		private Widget TreasuryTooltipWidget { get; set; }

		/// <summary>
		/// Stacks the sprite above the text, 4 apart and centred, for the tooltips of Normal,
		/// Nightmare and Treasury.
		/// </summary>
		private Widget CreateSpriteTextTooltipWidget(string spriteKey, string textKey)
		{
			var layoutWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.Center,
				MeasureTypes = MeasureTypes.WrapContent,
				Orientation = ListWidgetOrientation.Vertical,
				ChildWidgetDistance = 4
			};

			var innSpriteWidget = CreateTooltipInnSpriteWidget(spriteKey, Alignment.TopCenter);
			var tooltipTextWidget = CreateTooltipWidget(textKey);
			layoutWidget.Add(innSpriteWidget);
			layoutWidget.Add(tooltipTextWidget);
			return layoutWidget;
		}

		private Widget CreateBackEntryWidget()
		{
			var backLabelWidget = CreateMenuLabelWidget("Back", Back);
			backLabelWidget.Padding = EntryLeftPadding;
			var backTooltipWidget = CreateTooltipWidget("StartBackTooltip");
			return PreparePageBSwapperWidget(backLabelWidget, backTooltipWidget);
		}

		/// <summary>
		/// A heading is a label with no action in the inactive font. Only its padding positions it.
		/// </summary>
		private Widget CreateCategorySeparatorWidget(string key, Padding padding)
		{
			var textWidget = CreateMenuLabelWidget(key);
			textWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
			textWidget.Padding = padding;
			return textWidget;
		}

		private bool StartGameNormal()
		{
			return StartGame(false);
		}

		private bool StartGameNightmare()
		{
			return StartGame(true);
		}

		/// <summary>
		/// A null toggle (treasury locked) counts as not toggled, so the dungeon is entered.
		/// </summary>
		private bool StartGame(bool hardMode)
		{
			var treasureVault = TreasuryToggleWidget != null ? TreasuryToggleWidget.IsToggled : false;
			ScreenManager.PopStateUntil("InnPlay");
			// After popping, the current screen is taken as the InnPlayScreen that owns the statue
			// and both entry methods.
			var innPlayScreen = ScreenManager.CurrentValue as InnPlayScreen;
			innPlayScreen.Statue.SetHardMode(hardMode);
			if (treasureVault) innPlayScreen.StartEnteringTheTreasury();
			else innPlayScreen.StartEnteringTheDungeon();
			return true;
		}

		/// <summary>
		/// Nulling both properties stops a toggle from an earlier visit reaching StartGame when the
		/// treasury is not built again on the next OnEnter.
		/// </summary>
		protected override void OnExit()
		{
			TreasuryToggleWidget = null;
			TreasuryTooltipWidget = null;
			base.OnExit();
		}
	}
}
