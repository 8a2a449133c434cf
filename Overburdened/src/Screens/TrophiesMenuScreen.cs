/*
 * Builds the trophies menu: a trophy grid with a scroll bar on the left page of a book, and on the
 * right page a panel with name, description and progress plus an achieved label. Trophy names and
 * descriptions come from a string table loaded in OnEnter. Progress formats and the achieved label
 * come from the menu labels resource. The right-page texts are filled only when the grid raises
 * FocusedWidgetChanged; until then the name, description and progress texts stay empty. OnExit
 * drops every widget and table reference.
 */
using System;
using SolvaRel.Framework;
using SolvaRel.Services;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
	public class TrophiesMenuScreen : MenuScreen
	{
		#region Properties

		private TrophiesMenuWidget TrophiesMenuWidget { get; set; }
		private TextWidget NameWidget { get; set; }
		private TextWidget DescriptionWidget { get; set; }
		private TextWidget ProgressWidget { get; set; }
		private TextWidget UnlockedWidget { get; set; }
		private FallbackStringTable TrophyStrings { get; set; }
		private Widget scrollBarKnobWidget;

		#endregion
		#region Initialization

		protected override void OnEnter()
		{
			base.OnEnter();

			var menuFrameWidget = CreateTitledFrameWidget();

			CreateBookHeaderWidget("HeaderTrophies");
			// The table must be loaded before any focus change, because UpdateTrophyTooltip reads
			// from it.
			TrophyStrings = FallbackStringTable.Load(Assets, "Trophies.resx");

			// Create description panel
			var descriptionPanelWidget = new ListWidget()
			{
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForTop(24),
				Orientation = ListWidgetOrientation.Vertical,
				ChildWidgetDistance = 4,
			};

			NameWidget = OverburdenedScreen.CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.TitleFont, "", null);
			NameWidget.Alignment = Alignment.TopCenter;
			NameWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
			DescriptionWidget = OverburdenedScreen.CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, "", null);
			DescriptionWidget.Alignment = Alignment.TopCenter;
			DescriptionWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
			ProgressWidget = OverburdenedScreen.CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, "", null);
			ProgressWidget.Alignment = Alignment.TopCenter;
			ProgressWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;

			descriptionPanelWidget.Add(NameWidget);
			descriptionPanelWidget.Add(DescriptionWidget);
			descriptionPanelWidget.Add(ProgressWidget);

			UnlockedWidget = CreateMenuTextWidget("Achieved", null, false);
			UnlockedWidget.Alignment = Alignment.BottomCenter;
			UnlockedWidget.Padding = Padding.ForBottom(24);

			BookWidget.PageB.Add(descriptionPanelWidget);
			BookWidget.PageB.Add(UnlockedWidget);

			// Create trophy menu widget
			TrophiesMenuWidget = new TrophiesMenuWidget(OverburdenedGame.DefaultWidgetStyle, Assets) { Padding = new Padding(2, 12, 6, 0) };
			// The handler receives both the previous and the current trophy widget, but only
			// current is used.
			TrophiesMenuWidget.FocusedWidgetChanged += SelectedTrophyChanged;

			// Create slot selector.
			var slotSelectorWidget = CreateSlotSelectorWidget();
			// The selector is 28 by 28 and shifted by -2 on top and left, so it sits two units up
			// and left of the focused slot's origin.
			slotSelectorWidget.AbsoluteSize = new Size(28, 28);
			slotSelectorWidget.Padding = Padding.ForTopLeft(-2, -2);
			TrophiesMenuWidget.FocusedWidgetDecorator = slotSelectorWidget;

			var scrollBarWidget = CreateScrollBarWidget(TrophiesMenuWidget.AbsoluteSize.Height, ref scrollBarKnobWidget);

			TrophiesMenuWidget.RequestFocus();

			BookWidget.PageA.Add(TrophiesMenuWidget);
			BookWidget.PageA.Add(scrollBarWidget);
			menuFrameWidget.Add(BookWidget);
			menuFrameWidget.Add(CreateBackInputWidget());
			menuFrameWidget.RefreshLayout();

			RootWidget = menuFrameWidget;
			RootDrawable = menuFrameWidget;
		}

		private void SelectedTrophyChanged(TrophyWidget previous, TrophyWidget current)
		{
			var firstVisibleRow = TrophiesMenuWidget.FirstVisibleRowIndex;
			// The offset here is 4 rather than the 5 used by the treasury grid. Worked example:
			// FirstVisibleRowIndex 2 and GridHeight 8 give a ratio of 2/4 = 0.5. A height of 100
			// then puts the knob's top padding at 12 + round(64 × 0.5) = 44.
			var scrollableRows = TrophiesMenuWidget.GridHeight - 4;
			var scrollRatio = (float)firstVisibleRow / scrollableRows;
			var scroll = TrophiesMenuWidget.AbsoluteSize.Height - 36;
			scrollBarKnobWidget.Padding = Padding.ForTop(12 + (int)Math.Round(scroll * scrollRatio));


			// With no current trophy, the knob still moves but the texts keep their previous
			// content.
			if (current != null)
			{
				UpdateTrophyTooltip(current.Achievement);
				BookWidget.RefreshLayout();
			}
		}

		private void UpdateTrophyTooltip(Achievement achievement)
		{
			var descriptor = achievement.Descriptor;
			NameWidget.Text = TrophyStrings.GetString(descriptor.Name);
			DescriptionWidget.Text = TrophyStrings.GetString(descriptor.Description);

			// Trophies without a counter get an empty progress line, so stale progress from the
			// previously focused trophy is cleared.
			if (descriptor.HasCounter)
			{
				var descriptorCounter = descriptor.ProgressCounter;
				var statusCounter = achievement.Status.ProgressCounter;
				var formatString = LoadLocalizedString(Assets, "MenuLabels.resx", descriptorCounter.Format);
				// The format receives {0} current value, {1} maximum and {2} best value. For
				// example, value 3, max 10 and a format "{0}/{1}" give "3/10".
				ProgressWidget.Text = string.Format(formatString, statusCounter.Value, descriptorCounter.MaxValue, statusCounter.BestValue);
			}
			else
			{
				ProgressWidget.Text = "";
			}

			// A locked trophy gets an empty label rather than a removed widget, so the page layout
			// stays fixed.
			UnlockedWidget.Text = achievement.Status.IsUnlocked ? LoadLocalizedString(Assets, "MenuLabels.resx", "Achieved") : "";
		}

		protected override void OnExit()
		{
			TrophiesMenuWidget = null;
			scrollBarKnobWidget = null;
			NameWidget = null;
			DescriptionWidget = null;
			ProgressWidget = null;
			UnlockedWidget = null;
			TrophyStrings = default(FallbackStringTable);
			base.OnExit();
		}

		#endregion
	}
}
