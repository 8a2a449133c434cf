using SolvaRel.Framework;
using SolvaRel.Widgets;
using Overburdened.Components;

namespace Overburdened.Screens
{
    /// <summary>
    /// A <see cref="MenuScreen"/> subclass providing content of a game over screen. 
    /// </summary>
    public class GameOverMenuScreen : MenuScreen
    {
        #region properties

        private PlayerStatistics Statistics { get; set; }

        #endregion

        #region linked child widgets

        /// <summary>
        /// The widget with all menu entries.
        /// </summary>
        protected ListWidget MenuWidget { get; set; }

        /// <summary>
        /// The focused widget on screen enter.
        /// </summary>
        protected Widget FocusedOnEnterWidget { get; set; }

        /// <summary>
        /// The widget that enables the immortalization of the achievements of the player.
        /// </summary>
        protected Widget ImmortalizeWidget { get; set; }

        #endregion

        /// <summary>
        /// See <see cref="Screen.OnEnter"/>.
        /// </summary>
        protected override void OnEnter()
        {
            // Base enter creates BookWidget and disables player input before the statistics are
            // gathered.
            base.OnEnter();

            // Gather statistics of the game.
            PlayerComponent player = RetrieveGamePlayPlayer();
            DungeonComponent dungeon = RetrieveGamePlayDungeon();
            // The statistics are captured once on entry, so they reflect the state of the run at
            // game over.
            Statistics = PlayerStatistics.Collect(player, dungeon);

            // The list is created here, but adding entries and assigning the focus and immortalize
            // widgets is left to subclasses.
            MenuWidget = CreateMenuListWidget();
        }

        /// <summary>
        /// Shows only new screen.
        /// </summary>
        /// <returns><c>true</c>, to indicate that this method handled the input.</returns>
        protected bool EnterStatsMenu()
        {
            // Transfer statistics to the scoreboard screen.
            StatsMenuScreen statsMenuScreen = (ScreenManager).GetStateValue(ScreenNames.StatsMenu) as StatsMenuScreen;
            // The statistics are handed over before the push, so the stats screen has them when it
            // enters.
            statsMenuScreen.Statistics = Statistics;

            return EnterSubMenu(ScreenNames.StatsMenu);
        }

        /// <summary>
        /// Shows only new screen.
        /// </summary>
        /// <returns><c>true</c>, to indicate that this method handled the input.</returns>
        protected bool EnterHallOfFame()
        {
            // Transfer statistics to the scoreboard screen.
            HallOfFameMenuScreen statsMenuScreen = (ScreenManager).GetStateValue(ScreenNames.HallOfFameMenu) as HallOfFameMenuScreen;
            // The hall of fame screen receives the statistics it is meant to save before it is
            // entered.
            statsMenuScreen.StatisticsToSave = Statistics;

            return EnterSubMenu(ScreenNames.HallOfFameMenu);
        }

        /// <summary>
        /// Handles the event that the statistics were saved.
        /// </summary>
        public void OnStatisticsSaved()
        {
            // Once saved, the immortalize entry is removed so the same run cannot be saved twice.
            MenuWidget.Remove(ImmortalizeWidget);
            // Focus moves to the entry focused on enter, because the removed widget may have held
            // focus.
            FocusedOnEnterWidget.RequestFocus();
            BookWidget.RefreshLayout();
        }

        /// <summary>
        /// See <see cref="Screen.OnExit"/>.
        /// </summary>
        protected override void OnExit()
        {
            // These references are cleared so the next game over starts fresh.
            Statistics = null;
            MenuWidget = null;
            FocusedOnEnterWidget = null;
            ImmortalizeWidget = null;

            base.OnExit();
        }
    }
}
