/*
 * Builds the graphics options menu. On entering, page A of the book gets a list with four option
 * rows and a back entry. Focusing a row fills page B with that row's tooltip, and losing focus
 * clears page B again. Changing the screen mode applies it at once and switches which row shows as
 * toggled: scale mode in fullscreen, window size in windowed mode. Scale mode, window size and
 * screen shake are written to the shared Settings instance and flagged with SetChanged, and the
 * settings are saved in OnExit. Widget references made during creation are kept in properties so
 * the refresh methods can reach them, and they are cleared on exit.
 */
namespace Overburdened.Screens
{
	using System;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using SolvaRel;
	using SolvaRel.Assets;
	using SolvaRel.Framework;
	using SolvaRel.Graphics;
	using SolvaRel.Utility;
	using SolvaRel.Utility.Maths;
	using SolvaRel.Widgets;
	using SolvaRel.Widgets.Common;
	using Overburdened.Widgets;

	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complex by nature due to configuration.")]
	[SuppressMessage("Microsoft.Readability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Coupled by nature due to configuration.")]
	public class GraphicsMenuScreen : MenuScreen
	{
		/// <summary>
		/// Builds the tooltip key tables once per type. They are indexed later by the enum's
		/// integer value.
		/// </summary>
		static GraphicsMenuScreen()
		{
			WindowModeTooltipKeys = PrepareTooltipEnumNames(Enum<WindowMode>.GetNames());
			ScaleModeTooltipKeys = PrepareTooltipEnumNames(Enum<ViewportScaleMode>.GetNames());
		}

		private static string[] PrepareTooltipEnumNames(ReadOnlyCollection<string> strings)
		{
			string[] tooltipKeys = new string[strings.Count];
			// Each key is the enum name with "Tooltip" added, so a name "X" gives the key
			// "XTooltip". An empty name list gives an empty array.
			for (int i = 0; i < tooltipKeys.Length; i++) tooltipKeys[i] = strings[i] + "Tooltip";
			return tooltipKeys;
		}

		private TextWidget ScreenModeTooltipTextWidget { get; set; }

		private TextWidget ScreenModeValueTextWidget { get; set; }

		private ListWidget ScreenModeTooltipListWidget { get; set; }

		private ToggleableMenuTextWidget ScaleModeWidget { get; set; }

		private TextWidget ScaleModeTooltipTextWidget { get; set; }

		private TextWidget ScaleModeValueTextWidget { get; set; }

		private ListWidget ScaleModeTooltipListWidget { get; set; }

		private TextWidget ScreenShakeTooltipWidget { get; set; }

		private ToggleableMenuTextWidget WindowSizeWidget { get; set; }

		private ListWidget WindowSizeTooltipWidget { get; set; }

		private TextWidget WindowSizeValueWidget { get; set; }

		protected override void OnEnter()
		{
			base.OnEnter();

			// Create widgets
			CompositeWidget root = CreateTitledFrameWidget();
			TextWidget graphicsHeader = CreateBookHeaderWidget("HeaderGraphics");
			TextWidget backWidget = CreateMenuLabelWidget("Back", Back);
			TextWidget backTooltip = CreateTooltipWidget("GraphicsBackTooltip");
			ListWidget mainMenuList = CreateMenuListWidget();
			// The creation calls assign ScaleModeWidget and WindowSizeWidget, which
			// ScreenModeValueChanged needs. That handler only runs on later user input, so both
			// are set by the time it fires.
			mainMenuList.Add(CreateScreenModeWidget());
			mainMenuList.Add(CreateScaleModeWidget());
			mainMenuList.Add(CreateWindowSizeWidget());
			mainMenuList.Add(CreateScreenShakeWidget());
			mainMenuList.Add(PreparePageBSwapperWidget(backWidget, backTooltip));
			mainMenuList.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();

			// Compose new book
			BookWidget.PageA.Add(mainMenuList);
			// The Back entry gets focus first, so the menu opens on Back and not on an option row.
			backWidget.RequestFocus();

			// Compose widget tree
			root.Add(BookWidget);
			root.Add(CreateBackInputWidget(null));
			root.RefreshLayout();
			RootDrawable = RootWidget = root;
		}

		private Widget CreateScreenModeWidget()
		{
			CompositeWidget screenModeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
			};
			// The lambdas below capture this settings object and read WindowMode when focus
			// arrives, not when the row is built.
			Settings settings = Settings.Instance.Value;

			// Value selector
			var windowModeSelector = new EnumValueSelectorWidget<WindowMode>(OverburdenedGame.DefaultWidgetStyle);
			// The selector starts on the position of the stored window mode.
			windowModeSelector.SetSelected(windowModeSelector.Values.IndexOf(settings.WindowMode));
			windowModeSelector.ValueChanged += ScreenModeValueChanged;
			TextWidget screenModeLabel = CreateMenuLabelWidget("ScreenMode");

			// Tooltip
			ScreenModeTooltipListWidget = CreateMenuTooltipListWidget();
			ScreenModeTooltipTextWidget = CreateCenteredTooltipTextWidget(OverburdenedScreen.DefaultFont);
			ScreenModeValueTextWidget = CreateCenteredTooltipTextWidget(OverburdenedScreen.TitleFont);
			ScreenModeTooltipListWidget.Add(ScreenModeTooltipTextWidget);
			ScreenModeTooltipListWidget.Add(ScreenModeValueTextWidget);

			// Compose options
			screenModeWidget.Add(windowModeSelector);
			screenModeWidget.Add(screenModeLabel);
			// Focus shows the tooltip for the stored mode, and losing focus empties page B so
			// tooltips from different rows never stack.
			screenModeWidget.FocusReceived = () => RefreshScreenModeTooltip(settings.WindowMode);
			screenModeWidget.FocusLost = () => BookWidget.PageB.Clear();
			return screenModeWidget;
		}

		private void ScreenModeValueChanged(int selectedIndex, WindowMode windowMode)
		{
			// The new mode is applied right away. The toggles then show scale mode as active only
			// in fullscreen and window size only in windowed mode.
			OverburdenedGame.ChangeScreenSetup(windowMode);
			bool fullscreen = windowMode.IsFullscreenMode();
			ScaleModeWidget.IsToggled = fullscreen;
			WindowSizeWidget.IsToggled = !fullscreen;
			RefreshScreenModeTooltip(windowMode);
		}

		private void RefreshScreenModeTooltip(WindowMode windowMode)
		{
			// Clear widget as an early update
			BookWidget.PageB.Clear();

			// Update text
			FallbackStringTable tooltipStrings = FallbackStringTable.Load(Assets, "MenuLabels.resx");
			// The index (int)windowMode assumes the enum values match their positions in GetNames,
			// that is 0, 1, 2 and so on in declared order.
			ScreenModeTooltipTextWidget.Text = tooltipStrings.GetString(WindowModeTooltipKeys[(int)windowMode]);
			ScreenModeValueTextWidget.Text = tooltipStrings.GetString(Enum<WindowMode>.GetName(windowMode));

			// Make new layout
			BookWidget.PageB.Add(ScreenModeTooltipListWidget);
			// Layout is recomputed after the new list is added, so the changed strings are
			// measured.
			BookWidget.PageB.RefreshLayout();
		}

		private static readonly string[] WindowModeTooltipKeys;
		private Widget CreateScaleModeWidget()
		{
			CompositeWidget scaleModeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
			};
			Settings settings = Settings.Instance.Value;

			// Value selector
			var scaleModeSelector = new EnumValueSelectorWidget<ViewportScaleMode>(OverburdenedGame.DefaultWidgetStyle);
			scaleModeSelector.SetSelected(scaleModeSelector.Values.IndexOf(settings.ScaleMode));
			scaleModeSelector.ValueChanged += ScaleModeValueChanged;
			ScaleModeWidget = new ToggleableMenuTextWidget("ScaleMode");
			// This row starts toggled only when the stored window mode is a fullscreen mode.
			ScaleModeWidget.IsToggled = settings.WindowMode.IsFullscreenMode();

			// Tooltip
			ScaleModeTooltipListWidget = CreateMenuTooltipListWidget();
			ScaleModeTooltipTextWidget = CreateCenteredTooltipTextWidget(OverburdenedScreen.DefaultFont);
			ScaleModeValueTextWidget = CreateCenteredTooltipTextWidget(OverburdenedScreen.TitleFont);
			ScaleModeTooltipListWidget.Add(ScaleModeTooltipTextWidget);
			ScaleModeTooltipListWidget.Add(ScaleModeValueTextWidget);

			// Compose options
			scaleModeWidget.Add(scaleModeSelector);
			scaleModeWidget.Add(ScaleModeWidget);
			scaleModeWidget.FocusReceived = () => RefreshScaleModeTooltip(settings.ScaleMode);
			scaleModeWidget.FocusLost = () => BookWidget.PageB.Clear();
			return scaleModeWidget;
		}

		private void ScaleModeValueChanged(int selectedIndex, ViewportScaleMode scaleMode)
		{
			// The scale mode is written to the shared settings and flagged as changed, and the
			// tooltip is then refreshed to show it.
			Settings.Instance.Value.ScaleMode = scaleMode;
			Settings.SetChanged();
			RefreshScaleModeTooltip(scaleMode);
		}

		private static readonly string[] ScaleModeTooltipKeys;
		private void RefreshScaleModeTooltip(ViewportScaleMode scaleMode)
		{
			// Clear widget as an early update
			BookWidget.PageB.Clear();

			// Update text
			FallbackStringTable tooltipStrings = FallbackStringTable.Load(Assets, "MenuLabels.resx");
			// The same index rule holds here: ViewportScaleMode values must match their positions
			// in GetNames.
			ScaleModeTooltipTextWidget.Text = tooltipStrings.GetString(ScaleModeTooltipKeys[(int)scaleMode]);
			ScaleModeValueTextWidget.Text = tooltipStrings.GetString(Enum<ViewportScaleMode>.GetName(scaleMode));

			// Make new layout
			BookWidget.PageB.Add(ScaleModeTooltipListWidget);
			BookWidget.PageB.RefreshLayout();
		}

		private Widget CreateScreenShakeWidget()
		{

			Settings settings = Settings.Instance.Value;
			ToggleableMenuTextWidget toggleWidget = new ToggleableMenuTextWidget("ScreenShake");
			toggleWidget.IsToggled = settings.ScreenShake;
			// One assignment flips the setting and updates the toggle, so the two stay equal. A
			// shake then starts right after the change.
			toggleWidget.TextWidget.Select = () =>
			{
				toggleWidget.IsToggled = settings.ScreenShake = !settings.ScreenShake;
				Settings.SetChanged();
				OverburdenedGame.StartScreenShake(OverburdenedGame.ShakeDeath);
				return true;
			};
			ScreenShakeTooltipWidget = CreateTooltipWidget("ScreenShakeTooltip");
			// Focusing this row also starts a shake through RefreshScreenShakeTooltip, after page
			// B is rebuilt.
			toggleWidget.FocusReceived = RefreshScreenShakeTooltip;
			toggleWidget.FocusLost = () => BookWidget.PageB.Clear();
			return toggleWidget;
		}

		private void RefreshScreenShakeTooltip()
		{
			// Clear widget as an early update
			BookWidget.PageB.Clear();

			// Make new layout
			BookWidget.PageB.Add(ScreenShakeTooltipWidget);
			BookWidget.PageB.RefreshLayout();

			// Kick off screen shake, but only happens after the layout update has taken place
			OverburdenedGame.StartScreenShake(OverburdenedGame.ShakeDeath);
		}

		private Widget CreateWindowSizeWidget()
		{
			Settings settings = Settings.Instance.Value;
			CompositeWidget windowSizeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
			};

			// Value selector
			WindowSizeWidget = new ToggleableMenuTextWidget("WindowSize");
			// This is the opposite of the scale-mode toggle: the row is active only in windowed
			// mode.
			WindowSizeWidget.IsToggled = !settings.WindowMode.IsFullscreenMode();
			var windowSizeSelector = new ValueSelectorWidget<int>(OverburdenedGame.DefaultWidgetStyle, GenerateWindowSizeRange());
			windowSizeSelector.CyclicSelection = false; // If we did, we would now allow sizes such as 1x when displayable
			// The selector starts on the stored size's position in the generated range.
			windowSizeSelector.SetSelected(windowSizeSelector.Values.IndexOf(settings.WindowSize));
			windowSizeSelector.ValueChanged += WindowSizeValueChanged;

			// Tooltip
			TextWidget tooltipTextWidget = CreateTooltipWidget("WindowSizeTooltip");
			tooltipTextWidget.GraphicSprite.SpriteFont = OverburdenedScreen.DefaultFont;
			tooltipTextWidget.Alignment = Alignment.TopCenter;
			WindowSizeValueWidget = new TextWidget(new SpriteTextComponent(OverburdenedScreen.TitleFont, new StringBuilder(), OverburdenedGame.MenuFontInstance))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.TopCenter,
			};
			WindowSizeTooltipWidget = CreateMenuTooltipListWidget();
			WindowSizeTooltipWidget.Add(tooltipTextWidget);
			WindowSizeTooltipWidget.Add(WindowSizeValueWidget);

			// Compose window settings
			windowSizeWidget.Add(windowSizeSelector);
			windowSizeWidget.Add(WindowSizeWidget);
			windowSizeWidget.FocusReceived = () => RefreshWindowSizeTooltip();
			windowSizeWidget.FocusLost = () => BookWidget.PageB.Clear();
			return windowSizeWidget;
		}

		/// <summary>
		/// Tries factors 1 to 8 in turn and stops at the first whose scaled logical resolution
		/// reaches or passes the display's width or height. For example, a 320x180 logical size on
		/// a 1920x1080 display keeps factors 1 to 5, because factor 6 gives exactly 1920x1080 and
		/// ends the loop. The array is empty if factor 1 already fills the display.
		/// </summary>
		private int[] GenerateWindowSizeRange()
		{
			Game game = Game.Instance;
			Microsoft.Xna.Framework.Graphics.DisplayMode displayMode = game.GraphicsDevice.DisplayMode;
			Size refResolution = OverburdenedGame.LogicalResolution;
			var retValue = new System.Collections.Generic.List<int>();
			for (int i = 0; i < 8; i++)
			{
				int factor = i + 1;
				if (refResolution.Width * factor >= displayMode.Width || refResolution.Height * factor >= displayMode.Height) break;
				retValue.Add(factor);
			}

			return retValue.ToArray();
		}

		private void WindowSizeValueChanged(int index, int value)
		{
			Settings settings = Settings.Instance.Value;
			settings.WindowSize = value;
			Settings.SetChanged();
			// In fullscreen the new size is only stored. The window is rebuilt only while a
			// windowed mode is active.
			if (!settings.WindowMode.IsFullscreenMode()) OverburdenedGame.ChangeScreenSetup(settings.WindowMode);
			RefreshWindowSizeTooltip();
		}

		private void RefreshWindowSizeTooltip()
		{
			// Clear widget as an early update
			BookWidget.PageB.Clear();

			// Update value text
			StringBuilder windowSizeValueText = WindowSizeValueWidget.Text.ValueBuilder;
			windowSizeValueText.Clear();
			windowSizeValueText.Append(Settings.Instance.Value.WindowSize);

			// Make new layout
			BookWidget.PageB.Add(WindowSizeTooltipWidget);
			BookWidget.PageB.RefreshLayout();
		}

		/// <summary>
		/// Creates an empty, top-centred text widget using the menu font instance. The refresh
		/// methods fill in its text later.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Needed for initialization.")]
		private static TextWidget CreateCenteredTooltipTextWidget(Asset<SpriteFont> font)
		{
			TextWidget widget = OverburdenedScreen.CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, font, String.Empty);
			widget.Alignment = Alignment.TopCenter;
			widget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
			return widget;
		}

		protected override void OnExit()
		{
			// Scope of widget references ends here
			ScreenModeTooltipTextWidget = null;
			ScreenModeValueTextWidget = null;
			ScreenModeTooltipListWidget = null;
			ScaleModeWidget = null;
			ScaleModeTooltipTextWidget = null;
			ScaleModeValueTextWidget = null;
			ScaleModeTooltipListWidget = null;
			WindowSizeWidget = null;
			WindowSizeTooltipWidget = null;
			WindowSizeValueWidget = null;
			ScreenShakeTooltipWidget = null;

			base.OnExit();
			// Runs after the base exit and writes the settings changed on this screen.
			Settings.Save();
		}
	}
}
