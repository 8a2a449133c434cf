namespace Overburdened.Screens
{
    /// <summary>
    /// The keys under which the game registers its screens in the screen manager.
    /// </summary>
    public static class ScreenNames
    {
        public const string InnPlay = "InnPlay";

        public const string DungeonPlay = "DungeonPlay";

        public const string StatsMenu = "StatsMenu";

        public const string HallOfFameMenu = "HallOfFameMenu";
    }
}
