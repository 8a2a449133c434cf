/*
 * Builds the menu shown on death. A titled frame holds a book whose first page lists Retry, Stats,
 * Immortalize and ExitToInn entries, and PreparePageBSwapperWidget pairs each entry with its
 * tooltip widget. Retry gets focus when the screen is entered.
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
	public class DeathMenuScreen : GameOverMenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
			
			var root = CreateTitledFrameWidget();
			
			CreateBookHeaderWidget("HeaderDeath");
			
			FocusedOnEnterWidget = CreateMenuLabelWidget("Retry", RestartGame);
			var retryTooltipWidget = CreateTooltipWidget("RetryTooltip");
			
			var statsWidget = CreateMenuLabelWidget("Stats", EnterStatsMenu);
			var statsTooltipWidget = CreateTooltipWidget("StatsTooltip");
			
			var immortalizeWidget = CreateMenuLabelWidget("Immortalize", EnterHallOfFame);
			var immortalizeTooltipWidget = CreateTooltipWidget("GameOverHallOfFameTooltip");
			// The wrapped Immortalize entry is kept in ImmortalizeWidget and the same instance is
			// added to the menu below, so both refer to one widget.
			ImmortalizeWidget = PreparePageBSwapperWidget(immortalizeWidget, immortalizeTooltipWidget);
			
			var exitWidget = CreateMenuLabelWidget("ExitToInn", LeaveGame);
			var exitTooltipWidget = CreateTooltipWidget("GameOverExitToInnTooltip");
			
			// Entries are added in the order they appear on screen, with Retry first.
			MenuWidget.Add(PreparePageBSwapperWidget(FocusedOnEnterWidget, retryTooltipWidget));
			MenuWidget.Add(PreparePageBSwapperWidget(statsWidget, statsTooltipWidget));
			MenuWidget.Add(ImmortalizeWidget);
			MenuWidget.Add(PreparePageBSwapperWidget(exitWidget, exitTooltipWidget));
			
			MenuWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			FocusedOnEnterWidget.RequestFocus();
			
			BookWidget.PageA.Add(MenuWidget);
			
			root.Add(BookWidget);
			root.RefreshLayout();
			
			// The one root widget serves as the screen's widget root, drawable root and updateable
			// root.
			RootWidget = root;
			RootDrawable = root;
			RootUpdateable = root;
		}	
	}
}
