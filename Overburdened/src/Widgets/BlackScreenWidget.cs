/*
 * Draws a full-screen black rectangle whose transparency follows a fade-in, hold and fade-out
 * cycle, and forwards the cycle's stage events to listeners. The public Activate variants differ
 * only in the hold time and in whether the rectangle starts fully black and visible at once. Each
 * of them resets the timers, sets a starting color and then activates the fade component, in that
 * order. Each Update advances the fade and recomputes the color from its completion, and Draw
 * paints only while the fade is started.
 */
namespace Overburdened.Widgets
{
    using System;
    using SolvaRel.Framework;
    using SolvaRel.Graphics;
    using SolvaRel.Utility;
    using SolvaRel.Widgets;
    using Microsoft.Xna.Framework;
    using Overburdened.Components;

    public class BlackScreenWidget : Widget
    {
        public const string DefaultName = "BlackScreenWidget";

        private readonly FadeInOutComponent fadeInOut;

        public event Action Appear;
        public event Action FadeOutStarts;
        public event Action Disappear;

        public BlackScreenWidget()
        {
            Name = DefaultName;

            AutoRefreshLayout = false;
            MeasureTypes = MeasureTypes.Absolute;
            AbsoluteSize = OverburdenedGame.LogicalResolution;
            Alignment = Alignment.Absolute;
            AbsolutePosition = Point.Zero;
            Graphic = this.BlackRectangle = new SpriteComponent(Pixel.Instance.Value.Texture, Sprite.FullTexture, new Instance());

            // Timers start at the minimum interval and are replaced with real durations by Prepare
            // on every activation.
            this.fadeInOut = new FadeInOutComponent(TimerComponent.MinInterval, TimerComponent.MinInterval, TimerComponent.MinInterval);
            this.fadeInOut.AutoHideOnInput = true;
            this.fadeInOut.Appear += OnAppear;
            this.fadeInOut.VisibleOver += OnFadeOutStarts;
            this.fadeInOut.Finished += OnDisappear;
        }

        public void Activate()
        {
            ActivateInternal(0.5f, 2.0f, 1.0f);
        }

        public void ActivateShort()
        {
            ActivateInternal(0.5f, 0.25f, 1.0f);
        }

        public void ActivateImmediate()
        {
            // Holds for 2.5 s, compared with 2.0 s for Activate.
            ActivateImmediateInternal(0.5f, 2.5f, 1.0f);
        }

        public void ActivateImmediateShort()
        {
            ActivateImmediateInternal(0.5f, 0.25f, 1.0f);
        }

        void ActivateInternal(float fadeIn, float visible, float fadeOut)
        {
            // Starts transparent, so the fade-in runs from clear to black.
            Prepare(fadeIn, visible, fadeOut, Color.Transparent);
        }

        void ActivateImmediateInternal(float fadeIn, float visible, float fadeOut)
        {
            // Starts opaque and skips the fade-in by making the fade component visible right after
            // activation.
            Prepare(fadeIn, visible, fadeOut, Color.Black);
            this.fadeInOut.MakeVisible();
        }

        void Prepare(float fadeIn, float visible, float fadeOut, Color color)
        {
            // Timers are reset before Activate so that the new cycle runs with these durations.
            PrepareFadeInOutTimers(fadeIn, visible, fadeOut);
            UpdateColor(color);
            this.fadeInOut.Activate();
        }

        void PrepareFadeInOutTimers(float fadeIn, float visible, float fadeOut)
        {
            this.fadeInOut.ResetTimers(TimeSpan.FromSeconds(fadeIn), TimeSpan.FromSeconds(visible), TimeSpan.FromSeconds(fadeOut));
        }

        void OnAppear()
        {
            if (Appear != null) Appear();
        }

        void OnFadeOutStarts()
        {
            if (FadeOutStarts != null) FadeOutStarts();
        }

        void OnDisappear()
        {
            if (Disappear != null) Disappear();
        }

        public override void Update(GameTime gameTime)
        {
            this.fadeInOut.Update(gameTime);
            // The alpha is derived from the fade's completion on every frame, which overrides the
            // color set by Prepare from the first update onward.
            UpdateColor(Color.Black.MakeTransparent(this.fadeInOut.Completion));
        }

        void UpdateColor(Color color)
        {
            this.BlackRectangle.Instance.Color = color;
        }

        public override void Draw(GameTime gameTime)
        {
            // The rectangle is drawn only while the fade component reports that it has started.
            if (this.fadeInOut.IsStarted)
            {
                base.Draw(gameTime);
            }
        }

        SpriteComponent BlackRectangle { get; set; }

        public FadeInOutComponent FadeInOut { get { return this.fadeInOut; } }
    }
}
