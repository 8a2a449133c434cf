/*
 * Asks the player to confirm leaving the game. On entering, it builds a book with a Yes/No list on
 * page A and a centred tooltip on page B, plus a back-input handler. Yes calls ExitGame. No and
 * the back input both go through ExitClose, which plays the close sound and returns to the
 * previous screen. The finished tree becomes the screen's updateable, drawable and widget root.
 */
namespace Overburdened.Screens
{
	using System.Diagnostics.CodeAnalysis;
	using SolvaRel;
	using SolvaRel.Assets;
	using SolvaRel.Framework;
	using SolvaRel.Sound;
	using SolvaRel.Utility;
	using SolvaRel.Utility.Maths;
	using SolvaRel.Widgets;
	using SolvaRel.Widgets.Common;

	/// <summary>
	/// A menu screen for requesting the user to confirm exiting the game.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complex by nature due to configuration.")]
	[SuppressMessage("Microsoft.Readability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Coupled by nature due to configuration.")]
	public class ExitMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();

			// Create widgets
			CompositeWidget root = CreateTitledFrameWidget();
			TextWidget exitHeader = CreateBookHeaderWidget("HeaderExit");
			TextWidget exitTooltip = CreateTooltipWidget("ExitForSure");
			exitTooltip.Alignment = Alignment.Center;
			ListWidget list = CreateMenuListWidget();
			// The label order puts Yes first and No second in the list.
			list.Add(CreateMenuLabelWidget("Yes", ExitGame));
			list.Add(CreateMenuLabelWidget("No", ExitClose));
			list.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Focus is requested on the list, so keyboard or pad input reaches the Yes/No entries
			// at once.
			list.RequestFocus();

			// Compose new book
			BookWidget.PageA.Add(list);
			BookWidget.PageB.Add(exitTooltip);

			// Compose widget tree
			root.Add(BookWidget);
			// The back input uses the same handler as No, so cancelling and choosing No behave the
			// same.
			root.Add(CreateBackInputWidget(ExitClose));
			root.RefreshLayout();
			// A single assignment makes the one tree both updated and drawn, as well as the widget
			// root.
			RootUpdateable = RootDrawable = RootWidget = root;
		}

		/// <summary>
		/// Returns true, which is the bool that both the label and back-input callbacks require.
		/// </summary>
		private bool ExitClose()
		{
			AudioSystem.Play(OverburdenedGame.SoundExitClose, OverburdenedGame.CategorySound);
			Back();
			return true;
		}
	}
}
