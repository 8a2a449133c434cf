/*
 * Builds the audio options page: a menu list of four volume rows (master, sound, ambiance, music)
 * plus a back entry. Each row is handed one VolumeSettings from the shared Settings value.
 * Focusing a row attaches a panel sized like page B, which holds a tooltip and a volume bar, and
 * passes focus to that bar. Losing focus detaches the panel again. The bar writes volume changes
 * and mute toggles into the settings and marks them changed, and leaving the screen saves them.
 */
using System;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Overburdened.Widgets;
using static SolvaRel.Widgets.Common.StatefulWidget;
using Color = Microsoft.Xna.Framework.Color;

namespace Overburdened.Screens
{
	public class AudioMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();

			// The same Settings value is read again in CreateAudioBarWidget; each row below gets
			// one of its VolumeSettings, which that row's bar then edits.
			Settings settings = Settings.Instance.Value;

			var rootWidget = CreateTitledFrameWidget();
				CreateBookHeaderWidget("HeaderAudio");

				var backWidget = CreateMenuLabelWidget("Back", Back);
				var backTooltipWidget = CreateTooltipWidget("AudioBackTooltip");

				var pageAWidget = CreateMenuListWidget();
					pageAWidget.Padding = Padding.ForLeft(3);
					// The ref argument stores each row's detachable panel container in the
					// matching field.
					pageAWidget.Add(CreateAudioWidget("Master", "MasterTooltip", settings.Master, ref masterWidget));
					pageAWidget.Add(CreateAudioWidget("Sound", "SoundTooltip", settings.Sound, ref soundWidget));
					pageAWidget.Add(CreateAudioWidget("Ambiance", "AmbianceTooltip", settings.Ambiance, ref ambianceWidget));
					pageAWidget.Add(CreateAudioWidget("Music", "MusicTooltip", settings.Music, ref musicWidget));
					pageAWidget.Add(PreparePageBSwapperWidget(backWidget, backTooltipWidget));
					pageAWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
					
				// Initial focus starts on the back entry rather than the first volume row.
				backWidget.RequestFocus();
					
				BookWidget.PageA.Add(pageAWidget);
				
				rootWidget.Add(BookWidget);
				rootWidget.Add(CreateBackInputWidget());
			rootWidget.RefreshLayout();

			RootDrawable = RootWidget = rootWidget;
		}

		/// <summary>
		/// Returns a wrap-content row showing only the label; the panel with tooltip and bar is
		/// built up front, written to audioTooltipWidget, and attached only while the row has
		/// focus.
		/// </summary>
		private Widget CreateAudioWidget(string key, string tooltip, VolumeSettings volumeSettings, ref Widget audioTooltipWidget)
		{
			var audioWidget = new CompositeWidget {
				AutoRefreshLayout = false,
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
			};

			var fakePageBContainerWidget = new CompositeWidget {
				AutoRefreshLayout = false,
				Alignment = Alignment.Absolute,
				MeasureTypes = MeasureTypes.Absolute,
				MeasureConstraints = MeasureConstraints.None,
			};

				// Positioned at half the logical viewport width and the book's top padding, with
				// page B's size; with a 320-wide viewport, for example, its left edge sits at
				// x=160.
				var pageBWidget = new CompositeWidget {
					AutoRefreshLayout = false,
					Alignment = Alignment.Absolute,
					AbsolutePosition = new Point(
						OverburdenedGame.LogicalViewport.Width / 2,
						BookWidget.Padding.Top
					),
					MeasureTypes = MeasureTypes.Absolute,
					AbsoluteSize = BookWidget.PageB.AbsoluteSize,
				};

					var tooltipListWidget = CreateMenuTooltipListWidget();

						var ninepatchDisabled = new NinePatchSpriteComponent(
							Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml), 
							"MenuDisabled"
						);

						var toggleableMenuText = new ToggleableMenuTextWidget(key);
							// The label is lit while the channel is not muted.
							toggleableMenuText.IsToggled = !volumeSettings.Muted;
					
						var tooltipWidget = CreateTooltipWidget(tooltip);
						tooltipWidget.Alignment = Alignment.TopCenter;

						var barWidget = CreateAudioBarWidget(volumeSettings, toggleableMenuText, ninepatchDisabled);

						tooltipListWidget.Add(tooltipWidget);
						tooltipListWidget.Add(barWidget);

				pageBWidget.Add(tooltipListWidget);
				fakePageBContainerWidget.Add(pageBWidget);

			audioTooltipWidget = fakePageBContainerWidget;

			audioWidget.Add(toggleableMenuText);

			// Page B is cleared before the panel is attached to this row. RefreshLayout is called
			// by hand because AutoRefreshLayout is off, and focus then passes to the bar.
			audioWidget.FocusReceived = delegate {
				BookWidget.PageB.Clear();
				audioWidget.Add(fakePageBContainerWidget);
				audioWidget.RefreshLayout();
				barWidget.RequestFocus();
			};
			
			// Removing the panel instead of discarding it keeps it ready for the next time this
			// row is focused.
			audioWidget.FocusLost = delegate {
				audioWidget.Remove(fakePageBContainerWidget);
			};

			return audioWidget;
		}

		private ProgressWidget CreateAudioBarWidget(VolumeSettings volumeSettings, ToggleableMenuTextWidget toggleableMenuText, 
		NinePatchSpriteComponent ninepatchDisabled)
		{
			var settings = Settings.Instance.Value;

			var barWidget = new ProgressWidget(
				OverburdenedGame.DefaultWidgetStyle
			) {
				AutoRefreshLayout = false,
				Alignment = Alignment.TopCenter,
				MeasureTypes = MeasureTypes.Absolute,
				AbsoluteSize = new Size(50, 14),
				Steps = volumeSettings.Steps,
				Progress = volumeSettings.Volume,
			};

				// Selecting the bar flips the channel's mute flag, marks the settings changed and
				// keeps the label's toggle state in step with it.
				barWidget.Select = 
				delegate {
					volumeSettings.Muted = !volumeSettings.Muted;
					Settings.SetChanged();
					toggleableMenuText.IsToggled = !volumeSettings.Muted;
					return true;
				};
				
				// Each progress change copies the bar's value into the channel's Volume and marks
				// the settings changed.
				barWidget.ProgressChanged += delegate {
					volumeSettings.Volume = barWidget.Progress;
					Settings.SetChanged();
				};

				barWidget.GraphicStateful = CreateAudioBarWidgetGraphic();
				barWidget.ProgressGraphicWidget = CreateAudioBarWidgetProgressGraphicWidget();

			return barWidget;
		}

		private StatefulGraphic<IScreenSpaceDrawable> CreateAudioBarWidgetGraphic()
		{
			var assets = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

			var gfxStateful = new StatefulGraphic<IScreenSpaceDrawable>();
			gfxStateful.DefaultGraphic = new NinePatchSpriteComponent(assets, "AudioBarBack");

			// Disabled and Focused share this one dark-gray-tinted copy of the bar background;
			// other states use the untinted default.
			var gfxState = new NinePatchSpriteComponent(
				assets, 
				"AudioBarBack",
				new Instance() {
					Color = Color.DarkGray,
				}
			);
			gfxStateful.StateGraphics.Add(StateIds.Disabled, gfxState);
			gfxStateful.StateGraphics.Add(StateIds.Focused, gfxState);

			return gfxStateful;
		}

		private StatefulWidget CreateAudioBarWidgetProgressGraphicWidget()
		{
			var assets = Assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

			var gfxStateful = new StatefulGraphic<IScreenSpaceDrawable>();
			gfxStateful.DefaultGraphic = new NinePatchSpriteComponent(assets, "AudioBar");

			// The fill graphic fills its parent inside a 2-unit padding on every side, aligned
			// top-right.
			var progressGraphicWidget = new StatefulWidget {
				AutoRefreshLayout = false,
				MeasureTypes = MeasureTypes.FillParent,
				Alignment = Alignment.TopRight,
				Padding = Padding.ForAll(2),
				GraphicStateful = gfxStateful,
			};

			return progressGraphicWidget;
		}

		/// <summary>
		/// The row fields are cleared before base.OnExit, and the settings are saved only after it
		/// returns.
		/// </summary>
		protected override void OnExit()
		{
			masterWidget = null;
			soundWidget = null;
			ambianceWidget = null;
			musicWidget = null;

			base.OnExit();

			Settings.Save();
		}

		private Widget masterWidget;
		private Widget soundWidget;
		private Widget ambianceWidget;
		private Widget musicWidget;
	}
}
