/*
 * Builds the controls options page: a reset entry, five action rows (Inventory, Up, Down, Left,
 * Right) and a back entry. Focusing an action shows its ControlOptionWidget on page B. Selecting
 * the action makes that widget wait for a new control and moves focus to page B. The reset entry
 * is lit while custom bindings exist and clears them when selected. Custom controls are saved on
 * exit.
 */
using SolvaRel.Input;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Input;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
	public class ControlsMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();

			var rootWidget = CreateTitledFrameWidget();
				CreateBookHeaderWidget("HeaderControls");

				var backWidget = CreateMenuLabelWidget("Back", Back);
				var backTooltipWidget = CreateTooltipWidget("ControlsBackTooltip");

				var pageAWidget = CreateMenuListWidget();
				pageAWidget.Padding = Padding.ForTopLeft(24, 4);
					pageAWidget.Add(CreateResetWidget());
					// Inventory gets top padding 0 instead of the default -4, so only the first
					// action row is not pulled up toward the entry above it.
					pageAWidget.Add(CreateActionWidget("Inventory", 0));
					pageAWidget.Add(CreateActionWidget("Up"));
					pageAWidget.Add(CreateActionWidget("Down"));
					pageAWidget.Add(CreateActionWidget("Left"));
					pageAWidget.Add(CreateActionWidget("Right"));
					pageAWidget.Add(PreparePageBSwapperWidget(backWidget, backTooltipWidget));
					pageAWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
					
				BookWidget.PageA.Add(pageAWidget);

				backWidget.RequestFocus();
					
				rootWidget.Add(BookWidget);
				rootWidget.Add(CreateBackInputWidget());

			rootWidget.RefreshLayout();

			RootDrawable = RootWidget = rootWidget;
		}

		private Widget CreateResetWidget()
		{
			// Kept in a property because UpdateResetWidget and ResetToDefaultControls later
			// refresh its toggle state.
			ResetWidget = new ToggleableMenuTextWidget("ResetControls");
			ResetWidget.TextWidget.Select = ResetToDefaultControls;
			UpdateResetWidget();

			var tooltip = CreateTooltipWidget("ResetControlsTooltip");

			return PreparePageBSwapperWidget(ResetWidget, tooltip);
		}

		private void UpdateResetWidget()
		{
			ResetWidget.IsToggled = ControlsCustom.Controls.Count > 0;
		}

		private Widget CreateActionWidget(string action, int topPadding = -4)
		{
			var actionWidget = CreateMenuTextWidget(OverburdenedGame.DefaultFont, action);
			actionWidget.Padding = Padding.ForTopLeft(topPadding, 4);

			var setControlWidget = new ControlOptionWidget(Assets, action, actionWidget);
			// Each newly chosen custom control re-evaluates whether the reset entry is lit.
			setControlWidget.CustomControlSelected += UpdateResetWidget;
			
			// While this action is focused, its option widget replaces page B's contents and has
			// its layout rebuilt.
			actionWidget.FocusReceived = delegate {
				BookWidget.PageB.Clear();
				BookWidget.PageB.Add(setControlWidget);
				setControlWidget.ReinitializeLayout();
			};

			actionWidget.FocusLost = delegate {
				setControlWidget.ClearFocus();
			};

			// Selection starts waiting for a new binding, then moves focus to page B.
			actionWidget.Select = delegate {
				setControlWidget.AwaitControl();
				BookWidget.PageB.RequestFocus();
				return true;
			};

			return actionWidget;
		}

		private bool ResetToDefaultControls()
		{
			// Emptying the custom scheme leaves Count at 0, so the reset entry goes unlit.
			ControlsCustom.Controls.Clear();
			ResetWidget.IsToggled = ControlsCustom.Controls.Count > 0;

			return true;
		}

		protected override void OnExit()
		{
			InputControllerComponent.ControlsCustom.Save();
			ResetWidget = null;

			base.OnExit();
		}

		/// <summary>
		/// Read through the input controller on every access rather than cached.
		/// </summary>
		private ControlScheme ControlsCustom
		{ 
			get { return InputControllerComponent.ControlsCustom.Value; }
		}

		private ToggleableMenuTextWidget ResetWidget { get; set; }
	}
}
