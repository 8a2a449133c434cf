/*
 * Shows a level-entry notification by placing a LevelWidget inside the inherited Frame and keeping
 * at most one pending notice. A new notice cuts the current fade short. Update shows the pending
 * notice only once the running fade has finished, detaching the Frame whenever nothing is fading.
 */
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Utility;

namespace Overburdened.Widgets
{
    public class LevelNotificationWidget : NotificationWidget
    {
        public const string DefaultName = "LevelNotificationWidget";
        /// <summary>
        /// Holds the most recent notice waiting to be shown; a newer call overwrites an older one
        /// that has not been shown yet.
        /// </summary>
        private Pair<string, string>? nextLevelInfo = null;

        public LevelNotificationWidget(AssetProvider assets) : base(assets)
        {
            Name        = DefaultName;
            LevelWidget = new LevelWidget();
            Frame.Add(LevelWidget);
        }

        public void NotifyLevelInfo(string entering, string name)
        {
            nextLevelInfo = new Pair<string, string>(entering,name);
            if (!LevelWidget.FadeInOut.IsFinished)
            {
                // Starts the fade-out of the current notice, so the pending one can take its place
                // once the fade finishes.
                LevelWidget.FadeInOut.StartFadeOut();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        if (LevelWidget.FadeInOut.IsFinished)
        {
            Remove(Frame);
        }
        // The Frame was just removed above if the fade had finished, so it is added back here only
        // when a pending notice is being activated.
        if (nextLevelInfo.HasValue && LevelWidget.FadeInOut.IsFinished)
        {
            Add(Frame);
                Pair<string, string> info = nextLevelInfo.Value;
                LevelWidget.Activate(info.Item1, info.Item2);
            nextLevelInfo = null;
        }
            // The inherited instance colors follow the level text's fade completion.
            UpdateInstanceColors(Color.White.MakeTransparent(LevelWidget.FadeInOut.Completion));
        }

        public LevelWidget LevelWidget { get; private set; }
    }
}
