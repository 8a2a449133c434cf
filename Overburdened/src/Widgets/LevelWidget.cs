/*
 * Fades in a two-line level title: an "entering" line in the default font and the level name in
 * the title font below it. Activate sets the texts, lays them out and starts a FadeInOutComponent,
 * and Update recomputes the text color from its Completion every frame. The Appear event sets the
 * full menu color, and the Finished event clears both texts. LevelNotificationWidget checks
 * FadeInOut to know when a new title may start.
 */
using System;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Components;

namespace Overburdened.Widgets
{
    public class LevelWidget : ListWidget
    {
        public const string DefaultName = "LevelWidget";

        public FadeInOutComponent FadeInOut
        {
            get { return fadeInOut; }
        }

        private TextWidget EnteringWidget { get; set; }
        private TextWidget NameWidget { get; set; }
        private readonly FadeInOutComponent fadeInOut;

        public LevelWidget()
        {
            Name               = DefaultName;
            // Layout is refreshed by hand in Activate after the texts change.
            AutoRefreshLayout  = false;
            Alignment          = Alignment.Center;
            MeasureTypes       = MeasureTypes.WrapContent;
            EnteringWidget     = InitializeTextWidget(OverburdenedGame.DefaultFont);
            NameWidget         = InitializeTextWidget(OverburdenedGame.TitleFont);
            // Adds a 2-pixel gap between the two lines.
            NameWidget.Padding = Padding.ForTop(2);
            // The three timings and AutoHideOnInput go to the fade component, which decides how
            // they shape Completion.
            fadeInOut = new FadeInOutComponent(
                TimeSpan.FromSeconds(0.5),
                TimeSpan.FromSeconds(2.0),
                TimeSpan.FromSeconds(1.0))
            {
                AutoHideOnInput = true
            };
            fadeInOut.Appear   += OnAppear;
            fadeInOut.Finished += OnFinished;
        }

        private TextWidget InitializeTextWidget(Asset<SolvaRel.Graphics.SpriteFont> fontAsset)
        {
            TextWidget textWidget = new TextWidget(new SolvaRel.Graphics.SpriteTextComponent(fontAsset, new Instance())) { AutoRefreshLayout = false, Alignment = Alignment.TopCenter };
            Add(textWidget);
            return textWidget;
        }

        public void Activate(string entering,string name)
        {
            // The texts are set before RefreshLayout so the wrap-content size fits them, and the
            // fade starts only after layout.
            Prepare(entering, name);
            // Starts transparent until Update applies the fade's color.
            UpdateColors(Color.Transparent);
            RefreshLayout();
            fadeInOut.Activate();
        }

        private void OnAppear()
        {
          UpdateColors(OverburdenedGame.Colors.Value["MenuFont"]);
        }

        private void OnFinished()
        {
            UpdateColors(Color.Transparent);
            // Clears both lines so a finished title leaves nothing to measure or draw until the
            // next Activate.
            Prepare("","");
        }

        private void Prepare(string entering,string name)
        {
            EnteringWidget.Text = entering;
            NameWidget.Text     = name;
        }

        public override void Update(GameTime gameTime)
        {
            fadeInOut.Update(gameTime);
            float completion = fadeInOut.Completion;
            // Overrides any color set elsewhere with the menu color at this frame's fade
            // transparency.
            UpdateColors(OverburdenedGame.Colors.Value["MenuFont"].MakeTransparent(completion));
        }

        private void UpdateColors(Color font)
        {
            EnteringWidget.GraphicSprite.Instance.Color = font;
            NameWidget.GraphicSprite.Instance.Color     = font;
        }
    }
}
