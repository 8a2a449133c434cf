using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.World;
using Overburdened.Components;

namespace Overburdened.Screens
{
    /// <summary>
    /// The inn the hero walks between runs. Walking onto one of its objects opens the screen the
    /// object stands for; the trap door leads into the dungeon.
    /// </summary>
    public class InnPlayScreen : GamePlayScreen
    {
        private static readonly Point LocationStart = new Point(9, 9);

        #region Public Properties

        public StatueComponent Statue { get; private set; }

        #endregion

        #region Properties

        private TreasuryComponent Treasury { get; set; }

        #endregion

        #region Callback Handling

        /// <summary>
        /// Input stays off until the title gives way and StartIntro enables it again.
        /// </summary>
        protected override void OnEnter()
        {
            base.OnEnter();

            DisablePlayerInput(Player);
        }

        protected override Asset<TileSet> ProvideDungeonTileSet()
        {
            return Assets.Load<TileSet>(AssetPaths.Graphics.InnTilesXml);
        }

        /// <summary>
        /// The inn map reuses the tile set already loaded for the dungeon. The stairs are moved off
        /// the map to (-1, -1), so the inn has no way down but the trap door.
        /// </summary>
        protected override void GenerateDungeon()
        {
            Asset<TileMap> tileMap = Assets.Load<TileMap>(AssetPaths.Entities.InnTmx);
            tileMap.Value.TileSet = Dungeon.TileMap.Value.TileSet;
            Dungeon.TileMap = tileMap;
            Dungeon.SetStairsPosition(new Point(-1, -1));
            Player.Movement.Point = LocationStart;

            CreateInnEntities();
        }

        /// <summary>
        /// The map loader reads no objects, so the objects stand on fixed tiles. Each one is drawn
        /// with the Inn.xml sprite of its name and opens its screen when the hero reaches it.
        /// </summary>
        private void CreateInnEntities()
        {
            CreateInnEntity("TrapDoor", new Point(9, 6), "StartMenu");
            CreateInnEntity("BookShelf1", new Point(4, 1), "OptionsMenu");
            CreateInnEntity("BookShelf2", new Point(6, 1), "ItemLogMenu");
            CreateInnEntity("BookShelf3", new Point(8, 1), "MonsterLogMenu");
            CreateInnEntity("Trophies", new Point(12, 1), "TrophiesMenu");
            CreateInnEntity("HallOfFame", new Point(14, 1), "HallOfFameMenu");
            CreateInnEntity("OldGuy", new Point(4, 5), EnterStoryPlay);
            CreateInnEntity("DrunkGuy", new Point(15, 5), "CreditsMenu");
            CreateInnEntity("Exit", new Point(2, 10), "ExitMenu");

            Statue = StatueComponent.CreateEntity(Assets, new Point(12, 9));
            Dungeon.Entities[new Point(12, 9)] = Statue.Entity;

            Treasury = TreasuryComponent.CreateEntity(Assets, new Point(15, 9));
            Treasury.PlayerReached = StartEnteringTheTreasury;
            Dungeon.Entities[new Point(15, 9)] = Treasury.Entity;

            InitializeUnlockStates();
        }

        private void CreateInnEntity(string key, Point coordinate, string screen)
        {
            CreateInnEntity(key, coordinate, player => ScreenManager.PushStateValue(screen));
        }

        private void CreateInnEntity(string key, Point coordinate, InteractionComponent.ReachedInteractionHandler reachedHandler)
        {
            Dungeon.Entities[coordinate] = InteractionComponent.CreateWorldEntity(
                key + "Entity",
                null,
                reachedHandler,
                coordinate,
                Assets.Load<SpriteSheet>(AssetPaths.Graphics.InnXml),
                Assets.Load<Texture2D>(AssetPaths.Graphics.InnBordersPng),
                key);
        }

        /// <summary>
        /// Statue and treasury show up once their common unlock is reached, which a run may do.
        /// </summary>
        private void InitializeUnlockStates()
        {
            Statue.InitializeUnlockState();
            Treasury.InitializeUnlockState();
        }

        protected override void PrepareWidgets(CompositeWidget frameWidget)
        {
            frameWidget.Add(CreateBackInputWidget(OpenMainMenu));
        }

        private bool OpenMainMenu()
        {
            ScreenManager.PushStateValue("MainMenu");
            return true;
        }

        #endregion

        #region Screen Flow

        /// <summary>
        /// Runs once, while the title fades out above the inn.
        /// </summary>
        public void StartIntro()
        {
            EnablePlayerInput(Player);
            HeroAppears();
        }

        public void StartEnteringTheDungeon()
        {
            DungeonMode.SetTreasuryModes(false);
            StartTheDungeonCrawl();
        }

        public void StartEnteringTheTreasury()
        {
            DungeonMode.SetTreasuryModes(true);
            StartTheDungeonCrawl();
        }

        /// <summary>
        /// A retry comes here directly: the statue gives the difficulty again, and the treasury flag
        /// stays as the last entry set it.
        /// </summary>
        public void StartTheDungeonCrawl()
        {
            var dungeonPlay = ScreenManager.GetStateValue("DungeonPlay") as DungeonPlayScreen;
            dungeonPlay.Mode = Statue.Mode;
            ScreenManager.PushStateValue("DungeonPlay");
        }

        /// <summary>
        /// Back from a run: the dungeon's loops stop and the hero stands at the start again.
        /// </summary>
        public void ReEnteringTheInn()
        {
            PlayLoop(OverburdenedGame.Music, null, MusicDirectory);
            PlayLoop(OverburdenedGame.Ambiance, null, AmbianceDirectory);

            InitializeUnlockStates();
            Player.Movement.Point = LocationStart;
            HeroAppears();
        }

        private void HeroAppears()
        {
            Dungeon.Effects.CreateEffect(LocationStart, "Smoke");
            CreateNineTileEffect(LocationStart, "SmokeSmall", "SmokeTiny");
        }

        /// <summary>
        /// The story is no menu, so the hero is held here until the story tells the inn it ended
        /// or was cancelled.
        /// </summary>
        private void EnterStoryPlay(PlayerComponent player)
        {
            DisablePlayerInput(Player);
            ScreenManager.PushStateValue("StoryPlay");
        }

        public void CancelStoryPlay()
        {
            EnablePlayerInput(Player);
        }

        public void LeavingStoryPlay()
        {
            EnablePlayerInput(Player);
        }

        #endregion

        protected override void OnExit()
        {
            base.OnExit();

            Statue = null;
            Treasury = null;
        }
    }
}
