/*
 * Plays a story notification: a framed panel fades in and out as a whole while its text appears in
 * steps. DrawnCharacterCounts lists how many characters each step shows. Initialize sets the text
 * and restarts a chain of timers: start delay, then a fade-in for each step, then a visible hold,
 * then a fade-out. Each new step raises TextFadeInStarts. Draw renders the one text component
 * twice per frame, once as the previous prefix and once as the new prefix, each with its own
 * alpha.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

using Overburdened.Components;

namespace Overburdened.Widgets
{

	public class StoryNotificationWidget : NotificationWidget
	{
		public const string DefaultName = "StoryNotificationWidget";

		private TextWidget TextWidget { get; set; }

		private ConstrainedSpriteTextComponent TextComponent { get; set; }

		private int DrawIndex { get; set; }

		public readonly FadeInOutComponent FadeInOut;
		public readonly List<int> DrawnCharacterCounts = new List<int>();
		private readonly TimerComponent textFadeInStartTimer;
		private readonly TimerComponent textFadeInTimer;
		private readonly TimerComponent textVisibleTimer;
		private readonly TimerComponent textFadeOutTimer;

		public Action TextFadeInStarts { get; set; }

		public StoryNotificationWidget(AssetProvider assets)
			: base(assets)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			Padding = Padding.ForBottom(144);

			// These timings set the panel's fade-in, hold and fade-out lengths. Update converts
			// their completion into the panel's colour.
			FadeInOut = new FadeInOutComponent(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(16.5), TimeSpan.FromSeconds(1.0));
			TextComponent = new ConstrainedSpriteTextComponent(OverburdenedGame.TitleFont, OverburdenedGame.LogicalResolution.Width, new Instance { Color = Color.Transparent });
			TextWidget = new TextWidget(TextComponent) { AutoRefreshLayout = false, MeasureTypes = MeasureTypes.WrapContent, Alignment = Alignment.Center };

			textFadeInStartTimer = new TimerComponent(TimeSpan.FromSeconds(0.5), false, OnTextFadeInStartTimerFinihsed, TimerComponent.AutoComplete.Stop);
			textFadeInTimer = new TimerComponent(TimeSpan.FromSeconds(2), false);
			textFadeInTimer.OnFinish = OnTextFadeInTimerFinihsed;
			textVisibleTimer = new TimerComponent(TimeSpan.FromSeconds(1), false);
			textVisibleTimer.OnFinish = OnTextVisibleTimerFinished;
			textFadeOutTimer = new TimerComponent(TimeSpan.FromSeconds(0.5), false);

			Add(Frame);
			Frame.Add(TextWidget);

			UpdateInstanceColors(Color.Transparent);
		}

		public void Initialize(StringProxy text)
		{
			TextComponent.Text = text;
			// Counts added before Initialize are cleared here, so the steps must be supplied
			// afterwards.
			DrawnCharacterCounts.Clear();
			DrawIndex = 0;
			RefreshLayout();
			textFadeInStartTimer.Restart();
			textFadeInTimer.Stop();
			textVisibleTimer.Stop();
			textFadeOutTimer.Stop();
		}

		private void OnTextFadeInStartTimerFinihsed(TimerComponent t)
		{
			OnTextFadeInStarts();
			textFadeInTimer.Restart();
		}

		private void OnTextFadeInTimerFinihsed(TimerComponent t)
		{
			DrawIndex++;

			// With counts [12, 30], the first fade-in shows 12 characters and DrawIndex becomes 1.
			// The second fades in 30 characters over the first, and DrawIndex becomes 2. That
			// equals the count, so the hold begins and the fade-in timer is paused instead of
			// reset.
			if (DrawIndex >= DrawnCharacterCounts.Count)
			{
				textVisibleTimer.Restart();
				t.Pause();
			}
			else
			{
				OnTextFadeInStarts();
				t.Reset();
			}
		}

		private void OnTextFadeInStarts()
		{
			if (TextFadeInStarts != null)
			{
				TextFadeInStarts();
			}
		}

		private void OnTextVisibleTimerFinished(TimerComponent t)
		{
			textFadeOutTimer.Restart();
		}

    public override void Update(GameTime gameTime)
    {
			base.Update(gameTime);
			FadeInOut.Update(gameTime);
			textFadeOutTimer.Update(gameTime);
			textVisibleTimer.Update(gameTime);
			textFadeInTimer.Update(gameTime);
			textFadeInStartTimer.Update(gameTime);

			UpdateInstanceColors(Color.White.MakeTransparent(FadeInOut.Completion));
    }

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			Color clear = OverburdenedGame.MenuFontInstance.Color;

			// The prefix from the previous step is drawn with the fade-out timer's inverse
			// completion. After the last step this is the only text drawn, and it fades away once
			// the hold ends.
			float outTrans = textFadeOutTimer.CompletionInverse;
			DrawText(gameTime, DrawIndex - 1, clear.MakeTransparent(outTrans));

			float inTrans = textFadeInTimer.Completion;
			DrawText(gameTime, DrawIndex, clear.MakeTransparent(inTrans));
			
		}

		private void DrawText(GameTime gameTime, int index, Color color)
		{
			// The index is -1 during the first step and equals the count after the last, so these
			// draws are skipped.
			if (index > -1 && index < DrawnCharacterCounts.Count)
			{
				TextComponent.MaxDrawLength = DrawnCharacterCounts[index];
				TextComponent.Instance.Color = color;
				TextComponent.DrawInScreenSpace(gameTime, TextWidget.Bounds);
			}
		}

	}
}
