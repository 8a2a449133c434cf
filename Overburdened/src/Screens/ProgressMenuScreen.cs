/*
 * Builds the progress menu each time the screen is entered. Five labelled entries are stacked in a
 * menu list on page A of the book widget, and each is paired with its own tooltip through
 * PreparePageBSwapperWidget. Hall of fame, trophies, monsters and artifacts each open a sub menu
 * by its key, and Back calls Back. Once the layout is refreshed, it becomes the screen's root
 * widget and drawable.
 */
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

namespace Overburdened.Screens
{
	public class ProgressMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
			var rootLayout = CreateTitledFrameWidget();
			CreateBookHeaderWidget("HeaderProgress");

			var hallOfFame = CreateMenuLabelWidget("ProgressHallOfFame", () => EnterSubMenu("HallOfFameMenu"));
			var hallOfFameTooltipWidget = CreateTooltipWidget("ProgressHallOfFameTooltip");

			var trophiesWidget = CreateMenuLabelWidget("Trophies", () => EnterSubMenu("TrophiesMenu"));
			var trophiesTooltipWidget = CreateTooltipWidget("ProgressTrophiesTooltip");

			var monstersWidget = CreateMenuLabelWidget("Monsters", () => EnterSubMenu("MonsterLogMenu"));
			var monstersTooltipWidget = CreateTooltipWidget("ProgressMonstersTooltip");

			var artifactsWidget = CreateMenuLabelWidget("Artifacts", () => EnterSubMenu("ItemLogMenu"));
			var artifactsTooltipWidget = CreateTooltipWidget("ProgressArtifactsTooltip");

			var backWidget = CreateMenuLabelWidget("Back", Back);
			var backTooltipWidget = CreateTooltipWidget("ProgressBackTooltip");

			var menuWidgets = CreateMenuListWidget();
			menuWidgets.Add(PreparePageBSwapperWidget(hallOfFame, hallOfFameTooltipWidget));
			menuWidgets.Add(PreparePageBSwapperWidget(trophiesWidget, trophiesTooltipWidget));
			menuWidgets.Add(PreparePageBSwapperWidget(monstersWidget, monstersTooltipWidget));
			menuWidgets.Add(PreparePageBSwapperWidget(artifactsWidget, artifactsTooltipWidget));
			menuWidgets.Add(PreparePageBSwapperWidget(backWidget, backTooltipWidget));
			menuWidgets.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Focus starts on the last entry, Back, rather than the first, so an immediate confirm
			// leaves the menu.
			backWidget.RequestFocus();

			BookWidget.PageA.Add(menuWidgets);
			rootLayout.Add(BookWidget);
			rootLayout.Add(CreateBackInputWidget(null));
			// Refreshed only after every child, including the book and back input, has been added,
			// so the measurement covers the full tree.
			rootLayout.RefreshLayout();
			RootWidget = rootLayout;
			RootDrawable = rootLayout;
		}
	}
}
