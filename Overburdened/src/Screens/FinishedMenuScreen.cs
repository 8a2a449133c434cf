/*
 * Builds the victory game-over menu each time the screen is entered: four label entries, each
 * paired with a tooltip by PreparePageBSwapperWidget, go into MenuWidget on page A of the book,
 * which sits in a titled frame that becomes the screen's root.
 */
using Microsoft.Xna.Framework;
using Overburdened.Components;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Input;

namespace Overburdened.Screens
{
	/// <summary>
	/// Victory variant of the game-over menu; same entries as the death menu but Exit to Inn gets
	/// focus first.
	/// </summary>
	public class FinishedMenuScreen : GameOverMenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
			
			var root = CreateTitledFrameWidget();
			
			CreateBookHeaderWidget("HeaderFinished");
			
			var retryWidget = CreateMenuLabelWidget("Retry", RestartGame);
			var retryTooltipWidget = CreateTooltipWidget("RetryTooltip");
			
			var statsWidget = CreateMenuLabelWidget("Stats", EnterStatsMenu);
			var statsTooltipWidget = CreateTooltipWidget("StatsTooltip");
			
			var immortalizeWidget = CreateMenuLabelWidget("Immortalize", EnterHallOfFame);
			var immortalizeTooltipWidget = CreateTooltipWidget("GameOverHallOfFameTooltip");
			// Stored in the ImmortalizeWidget property rather than a local, and added below as the
			// third menu entry.
			ImmortalizeWidget = PreparePageBSwapperWidget(immortalizeWidget, immortalizeTooltipWidget);
			
			// Exit is the focused entry here, unlike the death menu where Retry is.
			FocusedOnEnterWidget = CreateMenuLabelWidget("ExitToInn", LeaveGame);
			var exitTooltipWidget = CreateTooltipWidget("GameOverExitToInnTooltip");
			
			MenuWidget.Add(PreparePageBSwapperWidget(retryWidget, retryTooltipWidget));
			MenuWidget.Add(PreparePageBSwapperWidget(statsWidget, statsTooltipWidget));
			MenuWidget.Add(ImmortalizeWidget);
			MenuWidget.Add(PreparePageBSwapperWidget(FocusedOnEnterWidget, exitTooltipWidget));
			
			MenuWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Focus is requested only after the decorator is assigned, so the initially focused
			// entry is drawn with it.
			FocusedOnEnterWidget.RequestFocus();
			
			BookWidget.PageA.Add(MenuWidget);
			
			root.Add(BookWidget);
			// Layout is refreshed only after the book holds the menu, so all four entries are
			// measured.
			root.RefreshLayout();
			
			RootWidget = root;
			RootDrawable = root;
			RootUpdateable = root;
		}
	}
}
