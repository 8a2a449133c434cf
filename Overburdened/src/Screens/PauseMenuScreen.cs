/*
 * Builds the pause menu each time the screen is entered. Six menu labels, each paired with a
 * tooltip, are wrapped by PreparePageBSwapperWidget and stacked in one focused list that goes on
 * the book's first page. Resume runs BackAndRestartInventoryPauseTimers, while Inventory, Options
 * and Progress open sub-menus by name. Restart and Exit to Inn run RestartGame and LeaveGame. The
 * resume tooltip reads the current dungeon profile from the DungeonPlay screen state, and the two
 * choices that lose progress share a tooltip layout with an added progress-lost line.
 */
using System;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Diagnostics;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Services;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Components;

namespace Overburdened.Screens
{
	public class PauseMenuScreen : MenuScreen
	{
		protected override void OnEnter ()
		{
			base.OnEnter();

			CompositeWidget frameWidget = CreateTitledFrameWidget();

			CreateBookHeaderWidget("HeaderPause");

			TextWidget resumeLabelWidget = CreateMenuLabelWidget("Resume", BackAndRestartInventoryPauseTimers);
			Widget resumeTooltipWidget = CreateResumeTooltipWidget();

			TextWidget inventoryLabelWidget = CreateMenuLabelWidget("Inventory", () => EnterSubMenu("InventoryMenu"));
			TextWidget inventoryTooltipWidget = CreateTooltipWidget("InventoryTooltip");

			TextWidget optionsLabelWidget = CreateMenuLabelWidget("Options", () => EnterSubMenu("OptionsMenu"));
			TextWidget optionsTooltipWidget = CreateTooltipWidget("OptionsTooltip");

			TextWidget progressLabelWidget = CreateMenuLabelWidget("Progress", () => EnterSubMenu("ProgressMenu"));
			TextWidget progressTooltipWidget = CreateTooltipWidget("ProgressTooltip");

			TextWidget restartLabelWidget = CreateMenuLabelWidget("Restart", RestartGame);
			ListWidget restartTooltipWidget = CreateProgressLostTooltipWidget("RestartTooltip");

			TextWidget exitLabelWidget = CreateMenuLabelWidget("ExitToInn", LeaveGame);
			ListWidget exitTooltipWidget = CreateProgressLostTooltipWidget("ExitToInnTooltip");

			// The order of the Add calls below is the order of the entries in the menu list.
			ListWidget listWidget = CreateMenuListWidget();
			listWidget.Add(PreparePageBSwapperWidget(resumeLabelWidget, resumeTooltipWidget));
			listWidget.Add(PreparePageBSwapperWidget(inventoryLabelWidget, inventoryTooltipWidget));
			listWidget.Add(PreparePageBSwapperWidget(optionsLabelWidget, optionsTooltipWidget));
			listWidget.Add(PreparePageBSwapperWidget(progressLabelWidget, progressTooltipWidget));
			listWidget.Add(PreparePageBSwapperWidget(restartLabelWidget, restartTooltipWidget));
			listWidget.Add(PreparePageBSwapperWidget(exitLabelWidget, exitTooltipWidget));
			listWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			listWidget.RequestFocus();

			BookWidget.PageA.Add(listWidget);

			frameWidget.Add(BookWidget);
			frameWidget.Add(listWidget);
			frameWidget.Add(CreateBackInputWidget());

			// Layout is computed once, after every child is in place, and the frame then serves as
			// the root for input, drawing and updating.
			frameWidget.RefreshLayout();
			RootWidget = frameWidget;
			RootDrawable = frameWidget;
			RootUpdateable = frameWidget;
		}

		/// <summary>
		/// Returns a centred frame that fills its parent and holds the resume tooltip. When the
		/// DungeonPlay screen has a dungeon and TryGetLocalizedLevelInfo finds the profile's
		/// NameResumeId, the localized level description is placed above the tooltip, top-centred.
		/// Otherwise only the tooltip is added.
		/// </summary>
		private Widget CreateResumeTooltipWidget ()
		{
			CompositeWidget frameWidget = new CompositeWidget { AutoRefreshLayout = false, Alignment = Alignment.Center, MeasureTypes = MeasureTypes.FillParent };

			DungeonPlayScreen dungeonPlayScreen = ScreenManager.GetStateValue("DungeonPlay") as DungeonPlayScreen;
			if (dungeonPlayScreen.Dungeon != null)
			{
				string nameId, description;
				DungeonProfile currentProfile = dungeonPlayScreen.Dungeon.CurrentProfile;
				if (dungeonPlayScreen.TryGetLocalizedLevelInfo(currentProfile.NameResumeId, out nameId, out description))
				{
					TextWidget locationWidget = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.TitleFont, description);
					locationWidget.Alignment = Alignment.TopCenter;
					locationWidget.Padding = Padding.ForTop(12);
					locationWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
					frameWidget.Add(locationWidget);
				}
			}

			frameWidget.Add(CreateTooltipWidget("ResumeTooltip"));

			return frameWidget;
		}

		/// <summary>
		/// Stacks the given tooltip over the shared ProgressLost text in a vertical list sized to
		/// its content, with both texts top-centred. Restart and Exit to Inn use it, so each of
		/// them warns that progress is lost.
		/// </summary>
		private static ListWidget CreateProgressLostTooltipWidget (string tooltip)
		{
			ListWidget resultWidget = new ListWidget { AutoRefreshLayout = false, Alignment = Alignment.Center, MeasureTypes = MeasureTypes.WrapContent, Orientation = ListWidgetOrientation.Vertical };

			TextWidget tooltipWidget = CreateTooltipWidget(tooltip);
			tooltipWidget.Alignment = Alignment.TopCenter;

			TextWidget progressLostWidget = CreateTooltipWidget("ProgressLost");
			progressLostWidget.Alignment = Alignment.TopCenter;

			resultWidget.Add(tooltipWidget);
			resultWidget.Add(progressLostWidget);

			return resultWidget;
		}
	}
}
