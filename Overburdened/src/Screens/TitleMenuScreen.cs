/*
 * Shows the title art in a framed screen that fades out and goes back, either after 2.5 seconds or
 * on any key press. StartFadeOut is guarded, so the one-second fade and the InnPlay screen's
 * StartIntro start only once, however many key presses or timer ticks trigger it.
 */
using System;
using Microsoft.Xna.Framework;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Diagnostics;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Game = SolvaRel.Game;

namespace Overburdened.Screens
{
	public class TitleMenuScreen : MenuScreen
	{
		private TimerComponent AutoStartTimer { get; set; }
		private TimerComponent FadeOutTimer { get; set; }
		private Instance Instance { get; set; }

		public TitleMenuScreen ()
		{
			TogglePlayerInput = false;
		}

		protected override void OnEnter ()
		{
			base.OnEnter();
			DrawUnderlaying = false;
			// The auto-start timer is created with true, while the fade timer gets false and is
			// started only by StartFadeOut.
			AutoStartTimer = new TimerComponent(TimeSpan.FromSeconds(2.5), true, t => StartFadeOut());
			FadeOutTimer = new TimerComponent(TimeSpan.FromSeconds(1.0), false, t => Back());

			Asset<SpriteSheet> spriteSheet = Assets.Load<SpriteSheet>(AssetPaths.Graphics.TitleXml);
			// Frame and art share one Instance, so changing its colour fades the whole screen. It
			// is drawn at double scale, as menu titles are.
			Instance = new Instance { Scale = new Vector2(2).Wrap() };
			CompositeWidget frameWidget = CreateTitledFrameWidget(Instance, Instance);

			SpriteWidget nameWidget = new SpriteWidget(new SpriteComponent(spriteSheet, "Art", Instance))
				{ Alignment = Alignment.BottomCenter, Padding = Padding.ForBottom(40) };
			frameWidget.Add(nameWidget);

			frameWidget.RefreshLayout();
			RootWidget = frameWidget;
			RootDrawable = frameWidget;
		}

		protected override void Update (GameTime gameTime)
		{
			base.Update(gameTime);
			KeyboardDevice keyboardDevice = Game.Instance.InputSystem.KeyboardDevice;
			if (keyboardDevice.IsAnyButtonDown)
			{
				StartFadeOut();
			}

			// The argument runs from 1 before the fade to 0 at its end; at half completion it is
			// 0.5.
			Instance.Color = Color.White.MakeTransparent(1.0f - FadeOutTimer.Completion);
			AutoStartTimer.Update(gameTime);
			FadeOutTimer.Update(gameTime);
		}

		private void StartFadeOut ()
		{
			// From this point the screen beneath is drawn as well, so it shows through as the
			// title fades.
			DrawUnderlaying = true;
			AutoStartTimer.Stop();
			if (!FadeOutTimer.IsStarted)
			{
				FadeOutTimer.Start();
				InnPlayScreen play = ScreenManager.GetStateValue("InnPlay") as InnPlayScreen;
				play.StartIntro();
			}
		}

		protected override void OnExit ()
		{
			base.OnExit();
			AutoStartTimer = null;
			FadeOutTimer = null;
			Instance = null;
		}
	}
}
