/*
 * Runs the game's startup, content setup, unlock tracking and window scaling, and shares the
 * results through static properties that screens and other code read. Initialize resolves the
 * culture, builds the audio category tree, input, random number generators, music and ambiance
 * stacks, global assets, unlock systems, screen states and the update hierarchy. LoadContent
 * creates the off-screen render target and the sprite that draws it to the window, and the draw
 * hierarchy. Item, monster and common unlocks are rebuilt from XML status files; trophies are
 * rebuilt from Steam stats in an asynchronous callback. Window size, window mode and scale mode
 * changes all end in OnScaleModeChanged, which fits the fixed 480x270 image into the real
 * viewport.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Input;
using SolvaRel.Framework;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility;
using SolvaRel.Sound;
using SolvaRel.Services;
using SolvaRel.Localization;
using SolvaRel.Tasking;
using SolvaRel.Collections;
using Steamworks;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Input;
using Overburdened.Screens;
using Overburdened.Widgets;
using Game = SolvaRel.Game;
using SpriteFont = SolvaRel.Graphics.SpriteFont;


namespace Overburdened
{

    public class OverburdenedGame : Game
    {

        #region Constants
        /// <summary>
        /// Combined into Folder, which names the application-data subfolder used as the second
        /// persistence path in CreatePersistentDataFallbackPaths.
        /// </summary>
        public const string DefaultFolderName = "Overburdened";
        public const string CompanyFolderName = "Sample Studio";
        public const string WindowTitle = "I Am Overburdened";
        public static readonly string Folder = Path.Combine(
            CompanyFolderName,
            DefaultFolderName);
        /// <summary>
        /// Fixed logical canvas that the off-screen target matches. Windowed sizes are integer
        /// multiples of it: a window size of 3 gives 1440x810.
        /// </summary>
        public static readonly Viewport LogicalViewport = new Viewport(
            0, 0,
            480, 270);
        /// <summary>
        /// Key under which Initialize registers the appearance generator in
        /// RandomNumberService.Generators; AppearanceRng looks it up again by this key.
        /// </summary>
        public const string AppearanceRngId = "Appearance";
        private static readonly Vector2
            ProfilerPosition = new Vector2(32.0f, 24.0f);
        /// <summary>
        /// One color per item power level, index 0 to 3. All start white and are overwritten from
        /// the Colors asset by RefreshColors; GetItemPowerLevelColor guards the index.
        /// </summary>
        public static
            readonly Color[] ItemPowerLevelColors = new Color[]
        {
            Color.White, Color.White, Color.White, Color.White
        };
        /// <summary>
        /// Fade durations handed to the music and ambiance LoopingSoundStackSystem constructors in
        /// Initialize.
        /// </summary>
        public static readonly TimeSpan
            MusicEaseInTime = TimeSpan.FromSeconds(3.0),
            MusicEaseOutTime = TimeSpan.FromSeconds(4.0),
            AmbianceEaseInTime = TimeSpan.FromSeconds(2.0),
            AmbianceEaseOutTime = TimeSpan.FromSeconds(2.0);
        #endregion
        #region Properties
        /// <summary>
        /// Child of the audio root category and parent of CategoryAmbiance, so the tree is root
        /// -&gt; Sound -&gt; Ambiance plus root -&gt; Music, each set to multiply by its parent's
        /// volume.
        /// </summary>
        public static AudioCategory CategorySound
        {
            get;
            private set;
        }
        public static AudioCategory CategoryAmbiance
        {
            get;
            private set;
        }
        public static AudioCategory CategoryMusic
        {
            get;
            private set;
        }
        /// <summary>
        /// Width and height of LogicalViewport (480x270) as a Size; OnScaleModeChanged measures the
        /// real viewport against it.
        /// </summary>
        public static Size LogicalResolution
        {
            get
            {
                Viewport viewport = LogicalViewport;
                return new Size(viewport.Width, LogicalViewport.Height);
            }
        }
        /// <summary>
        /// Render target that Layer draws the whole game into at logical resolution; created in
        /// LoadContent.
        /// </summary>
        public RenderTarget2D OffScreenTargetMain
        {
            get;
            private set;
        }
        /// <summary>
        /// Draws OffScreenTargetMain to the window. It starts at scale 2, and OnScaleModeChanged
        /// then replaces its Position and Scale values.
        /// </summary>
        public SpriteComponent OffScreenTargetSprite
        {
            get;
            private set;
        }
        public static Asset<ControlTrigger> ControlsBack
        {
            get;
            private set;
        }

        public static WidgetStyle DefaultWidgetStyle
        {
            get;
            private set;
        }

        public static Asset<SpriteFont> DefaultFont
        {
            get;
            private set;
        }

        public static Asset<SpriteFont> TitleFont
        {
            get;
            private set;
        }

        /// <summary>
        /// Fetched from the generator table on every access, so it only resolves after Initialize
        /// has registered AppearanceRngId.
        /// </summary>
        public static IRandomNumberGenerator AppearanceRng
        {
            get
            {
                return Game.Instance.RandomNumberService.Generators[AppearanceRngId];
            }
        }

        /// <summary>
        /// Created in CacheGlobalAssets from the asset repository and set to null again in
        /// OnExiting; item unlock descriptors and OnItemUnlocked read it.
        /// </summary>
        public static ItemDatabase ItemDatabase
        {
            get;
            private set;
        }

        public static MonsterDatabase MonsterDatabase
        {
            get;
            private set;
        }

        public static Asset<SoundWave> SoundExitClose
        {
            get;
            private set;
        }

        public static Asset<SerializableDictionary<String, Color>> Colors
        {
            get;
            private set;
        }

        /// <summary>
        /// Shared Instance whose Color RefreshColors sets, so every user of it follows a reload of
        /// the Colors asset.
        /// </summary>
        public static Instance MenuFontInstance
        {
            get;
            private set;
        }

        public static Instance MenuFontInactiveInstance
        {
            get;
            private set;
        }

        public static NinePatchSpriteComponent MenuTextInactiveGraphic
        {
            get;
            private set;
        }

        /// <summary>
        /// Created in Initialize. LoadContent hands it the off-screen sprite's Position wrapper,
        /// which is how a shake moves the whole scaled game image.
        /// </summary>
        public static ShakeComponent ScreenShake
        {
            get;
            private set;
        }

        public static Asset<Wrapper<ShakeProperties>> ShakeDamage
        {
            get;
            private set;
        }

        public static Asset<Wrapper<ShakeProperties>> ShakeDeath
        {
            get;
            private set;
        }

        /// <summary>
        /// Music loop stack on CategoryMusic. It is in the update hierarchy, and UnloadContent
        /// clears its cues.
        /// </summary>
        public static LoopingSoundStackSystem Music
        {
            get;
            private set;
        }

        public static LoopingSoundStackSystem Ambiance
        {
            get;
            private set;
        }

        public static UnlockSystemWidget UnlockSystemWidget
        {
            get;
            private set;
        }

        public static AchievementSystem ItemUnlocks
        {
            get;
            private set;
        }

        public static AchievementSystem MonsterUnlocks
        {
            get;
            private set;
        }

        /// <summary>
        /// Gate read by TryUnlockItem and TryUnlockMonster. PrepareUnlocks sets it to true once
        /// both systems exist; other code can set it to false to suspend those unlocks.
        /// </summary>
        public static bool CanUnlockItemsAndMonsters
        {
            get;
            set;
        }

        public static AchievementSystem CommonUnlocks
        {
            get;
            private set;
        }

        public static AchievementSystem TrophyUnlocks
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Starts from Program.AppId. PrepareUnlocks replaces it with the running app's ID when
        /// Steam is initialized, and OnUserStatsReceived compares incoming stats against it.
        /// </summary>
        private CGameID gameId = new CGameID(Program.AppId);
        /// <summary>
        /// Holds the stats-received callback in a field so that it lives as long as the game
        /// object.
        /// </summary>
        private Callback<UserStatsReceived_t> userStatsReceived;

        #region Methods
        protected override void Initialize()
        {

            Window.Title = WindowTitle;

            // Initializes everything related to sound
            Settings settings = Settings.Instance.Value;
            // Resolves settings.CultureInfoCode before any asset or screen is created.
            PrepareCultureInfo(settings);
            // Sound, Ambiance and Music categories are built here, and each settings volume entry
            // is bound to its category, so changing a volume setting drives that branch of the
            // tree.
            CategorySound = new AudioCategory()
            {
                ParentVolumeUsage = VolumeUsage.Multiplier
            };
            AudioSystem.RootCategory.SubCategories.Add(
                "Sound",
                CategorySound);
            settings.Sound.Category = CategorySound;
            CategorySound.SubCategories.Add(
                "Ambiance",
                (CategoryAmbiance = new AudioCategory()
            {
                ParentVolumeUsage = VolumeUsage.Multiplier
            }));
            settings.Ambiance.Category = CategoryAmbiance;
            AudioSystem.RootCategory.SubCategories.Add(
                "Music",
                (CategoryMusic = new AudioCategory
            {
                ParentVolumeUsage = VolumeUsage.Multiplier
            }));
            settings.Music.Category = CategoryMusic;
            // Master volume is bound to the root, which scales every category beneath it.
            settings.Master.Category = AudioSystem.RootCategory;

            // Setup default input device
            InputSystem.GamePadDevice = new GamePadDevice();
            InputControllerComponent.LoadControls(AssetRepository);

            // Trigger load of hall of fame
            HallOfFame.Instance.Load();

            // Adds appearance RNG source to actual generator
            IRandomNumberGenerator defaultGenerator = RandomNumberService.Default;
            // A separate generator seeded with the default generator's seed: the same seed gives
            // the same appearance sequence, and appearance draws never advance the default
            // generator's stream.
            RandomNumberService.Generators.Add(AppearanceRngId,
                new RandomNumberGenerator(defaultGenerator.Seed));

            // Initializes other subsystems
            ScreenShake = new ShakeComponent();
            // Requires CategoryMusic and CategoryAmbiance, which are created earlier in this
            // method.
            Music = new LoopingSoundStackSystem(AssetRepository, CategoryMusic,
                MusicEaseInTime, MusicEaseOutTime);
            Ambiance = new LoopingSoundStackSystem(AssetRepository, CategoryAmbiance,
                AmbianceEaseInTime, AmbianceEaseOutTime);
            
            // Must come before CacheGlobalAssets and PrepareUnlocks. PrepareUnlocks depends on the
            // ItemDatabase and MonsterDatabase that CacheGlobalAssets creates, so those two calls
            // also cannot swap.
            base.Initialize();

            // Caches into game some assets that will always be used
            CacheGlobalAssets();

            // Create all unlock descriptors
            PrepareUnlocks();

            // Adds stuff to game loop
            GameLoopTasks.Add(SteamService.Instance);

            // Change initial screen setup
            ChangeScreenSetup(settings.WindowMode);

            // Changes the render target rectangle because of viewport scale mode
            OnScaleModeChanged(settings.ScaleMode);

            // Build screen switching state machine
            ScreenManager.AddStateValue("InnPlay", new InnPlayScreen());
            // Each screen is registered under a string name; screens switch by these names, so
            // renaming one means updating every push of that name.
            ScreenManager.AddStateValue("MainMenu", new MainMenuScreen());
            ScreenManager.AddStateValue("StartMenu", new StartMenuScreen());
            ScreenManager.AddStateValue("OptionsMenu", new OptionsMenuScreen());
            ScreenManager.AddStateValue("ExitMenu", new ExitMenuScreen());
            ScreenManager.AddStateValue("DungeonPlay", new DungeonPlayScreen());
            ScreenManager.AddStateValue("TitleMenu", new TitleMenuScreen());
            ScreenManager.AddStateValue("ControlsMenu", new ControlsMenuScreen());
            ScreenManager.AddStateValue("GraphicsMenu", new GraphicsMenuScreen());
            ScreenManager.AddStateValue("AudioMenu", new AudioMenuScreen());
            ScreenManager.AddStateValue("HelpMenu", new HelpMenuScreen());
            ScreenManager.AddStateValue("HelpDungeonMenu", new HelpDungeonMenuScreen());
            ScreenManager.AddStateValue("HelpPlayerMenu", new HelpPlayerMenuScreen());
            ScreenManager.AddStateValue("ProgressMenu", new ProgressMenuScreen());
            ScreenManager.AddStateValue("ItemLogMenu", new ItemLogMenuScreen());
            ScreenManager.AddStateValue("MonsterLogMenu", new MonsterLogMenuScreen());
            ScreenManager.AddStateValue("TrophiesMenu", new TrophiesMenuScreen());
            ScreenManager.AddStateValue("PauseMenu", new PauseMenuScreen());
            ScreenManager.AddStateValue("DeathMenu", new DeathMenuScreen());
            ScreenManager.AddStateValue("StatsMenu", new StatsMenuScreen());
            ScreenManager.AddStateValue("HallOfFameMenu", new HallOfFameMenuScreen());
            ScreenManager.AddStateValue("ImmortalizeMenu", new ImmortalizeMenuScreen());
            ScreenManager.AddStateValue("InventoryMenu", new InventoryMenuScreen());
            ScreenManager.AddStateValue("ChoiceMenu", new ChoiceMenuScreen());
            ScreenManager.AddStateValue("TreasuryMenu", new TreasuryMenuScreen());
            ScreenManager.AddStateValue("StoryPlay", new StoryPlayScreen());
            ScreenManager.AddStateValue("CreditsMenu", new CreditsMenuScreen());
            ScreenManager.AddStateValue("FinishedCreditsMenu", new FinishedCreditsMenuScreen());
            ScreenManager.AddStateValue("FinishedMenu", new FinishedMenuScreen());
            ScreenManager.AddStateValue("DiagnosticPlay", new DiagnosticPlayScreen());
            ScreenManager.AddStateValue("ItemDiagnostic", new ItemDiagnosticScreen());
            // InnPlay is pushed first and TitleMenu second, leaving the title menu on top of the
            // inn screen on the state stack.
            ScreenManager.PushStateValue("InnPlay");
            ScreenManager.PushStateValue("TitleMenu");

            // Define initial composition hierarchy
            ListComposition updateHierarchy = new ListComposition(true);
            // Update order is shake, screens, unlock widget, music, ambiance. UnlockSystemWidget
            // is assigned in LoadContent, so it must already exist when this list is built.
            updateHierarchy.Add(ScreenShake);
            updateHierarchy.Add(ScreenManager);
            updateHierarchy.Add(UnlockSystemWidget);
            updateHierarchy.Add(Music);
            updateHierarchy.Add(Ambiance);
            RootUpdateable = updateHierarchy;

        }

        /// <summary>
        /// Takes the saved custom culture only when the user chose one and it is among the
        /// supported codes. In every other case it runs system detection: a custom "xx" that is not
        /// supported falls through to detection exactly as if no custom culture were set.
        /// </summary>
        private void PrepareCultureInfo(Settings settings)
        {

            List<String> supportedCultureInfoCodes = Settings.GatherSupportedCultureInfoCodes();

            if (settings.CustomCultureSet)
            {
                if (supportedCultureInfoCodes.IndexOf(settings.CustomCultureInfoCode) > -1)
                {
                    settings.CultureInfoCode = settings.CustomCultureInfoCode;
                }
                else
                {
                    DetectSystemDefaultCultureInfo(settings, supportedCultureInfoCodes);
                }
            }
            else
            {
                DetectSystemDefaultCultureInfo(settings, supportedCultureInfoCodes);
            }

        }


        /// <summary>
        /// Walks the fallback chain of the current culture and stores the first supported code, or
        /// "en" if none matches. Example: if the chain is pt-BR then pt, and only "pt" is
        /// supported, the result is "pt".
        /// </summary>
        private void DetectSystemDefaultCultureInfo(Settings settings,
            List<String> supportedCultureInfoCodes)
        {

            string resultCultureCode = "en";
            string currentCultureInfoCode =
                System.Globalization.CultureInfo.CurrentCulture.Name;
            System.Collections.ObjectModel.ReadOnlyCollection<String> fallbackChain = null;

            // An empty culture name (the invariant culture) falls back to the culture already
            // stored in the settings, and on a first start to "en".
            if (String.IsNullOrEmpty(currentCultureInfoCode))
            {
                // GetCultureInfo below throws for a name that is not a valid culture, so the
                // stored settings code must be a valid culture name.
                currentCultureInfoCode = settings.CultureInfoCode ?? resultCultureCode;
            }

            fallbackChain = CultureInfoExtension.GetFallbackCultureNames(
                System.Globalization.CultureInfo.GetCultureInfo(currentCultureInfoCode));

            foreach (string cultureInfoCode in fallbackChain)
            {
                if (supportedCultureInfoCodes.IndexOf(cultureInfoCode) > -1)
                {
                    resultCultureCode = cultureInfoCode;
                    break;
                }
            }

            // Always writes a value, so settings.CultureInfoCode is never left unset after this
            // runs.
            settings.CultureInfoCode = resultCultureCode;

        }


        protected override void LoadContent()
        {

            base.LoadContent();

            // We are going to use a virtual off-screen target with a fixed
            // logical resolution. This guarantees that no screen size will
            // be left unused or will have an unfair advantage over other
            // screens on games like first person shooters. Visibility should
            // also be fair between players and monitor sets.
            OffScreenTargetMain = new RenderTarget2D(GraphicsDevice,
                LogicalViewport.Width, LogicalViewport.Height, false,
                SurfaceFormat.Color, DepthFormat.None, 0,
                RenderTargetUsage.PreserveContents);
            // Sends everything Layer draws into the off-screen target, cleared to black each time,
            // instead of the back buffer.
            Layer.RenderTarget = OffScreenTargetMain;
            Layer.ClearColor = Color.Black;
            // PointClamp keeps pixels hard-edged when the small target is scaled up;
            // NonPremultiplied blending treats texture alpha as straight alpha.
            SpriteBatchComponent.SamplerState = SamplerState.PointClamp;
            SpriteBatchComponent.BlendState = BlendState.NonPremultiplied;

            // Created here rather than in Initialize. Initialize's update hierarchy and the unlock
            // callbacks both use it.
            UnlockSystemWidget = new UnlockSystemWidget(AssetRepository);
            UnlockSystemWidget.RefreshLayout();

            // The unlock widget is added after ScreenManager, so its notifications draw over the
            // screens.
            ListComposition drawableHierarchy = new ListComposition(true);
            drawableHierarchy.Add(ScreenManager);
            drawableHierarchy.Add(UnlockSystemWidget);
            SpriteBatchComponent.DrawableComponent = drawableHierarchy;

            // Initial scale 2 shows 960x540 until OnScaleModeChanged sets the real modifiers.
            OffScreenTargetSprite = new SpriteComponent(
                OffScreenTargetMain.Wrap<Texture2D>(null),
                Sprite.FullTexture,
                new Instance()
                {
                    Position = Vector2.Zero.Wrap(),
                    Scale = (Vector2.One * 2.0f).Wrap()
                });

            ScreenShake.Position = OffScreenTargetSprite.Instance.Position;

            // Keeps the sprite fitted whenever the user changes the scale mode in settings.
            Settings.Instance.Value.ScaleModeChanged += OnScaleModeChanged;

            // Creates a sprite batch component dedicated just to draw
            // the off screen render target
            SpriteBatchComponent offScreenSpriteBatch = new SpriteBatchComponent(
                OffScreenTargetSprite)
            {
                SamplerState = SamplerState.PointClamp,
                BlendState = BlendState.NonPremultiplied
            };

            // Layer is listed first so the target is filled before the second layer draws it to
            // the window on a black clear.
            ListComposition renderableComposition = new ListComposition(true);
            renderableComposition.Components.Add(Layer);
            renderableComposition.Components.Add(new LayerComponent(
                offScreenSpriteBatch, true, Color.Black));
            RootDrawable = renderableComposition;

        }


        /// <summary>
        /// Loads assets and builds shared objects that the screens read through the static
        /// properties. Several of these are needed by later steps: the databases by PrepareUnlocks,
        /// and the item sprite sheets by OnItemUnlocked.
        /// </summary>
        private void CacheGlobalAssets()
        {

            Asset<SpriteSheet> spriteSheet;

            // Preload some critical assets
            AssetRepository.Load<SpriteSheet>(AssetPaths.Graphics.TitleXml, false);

            // Create critical controls
            ControlsBack = AssetRepository.Load<ControlTrigger>(
                AssetPaths.Controls.ControlsBackXml, false);
            Asset<ControlTrigger> controlsSelect = AssetRepository.Load<ControlTrigger>(
                AssetPaths.Controls.ControlsSelectXml, false);

            // Create default widget style
            SoundEffectComponent
                focusMove = CreateGlobalSoundEffect(AssetPaths.Sound.FocusMoveWav),
                focusSlider = CreateGlobalSoundEffect(AssetPaths.Sound.FocusSliderWav);

            // Up and down play the focus-move sound, left and right the slider sound, so sliders
            // and lists sound different.
            DefaultWidgetStyle = new WidgetStyle()
            {
                Controls = AssetRepository.Load<WidgetControls>(
                    AssetPaths.Controls.MenuControlsXml, false),
                Effects = new WidgetEffects()
                {
                    Up = focusMove,
                    Down = focusMove,
                    Left = focusSlider,
                    Right = focusSlider,
                    Select = CreateGlobalSoundEffect(AssetPaths.Sound.FocusSelectWav),
                    HandoverFailed = CreateGlobalSoundEffect(AssetPaths.Sound.FocusFailWav)
                }
            };

            // Create default fonts
            DefaultFont = AssetRepository.Load<SpriteFont>(
                AssetPaths.Fonts.FontSmallXml, false);
            TitleFont = AssetRepository.Load<SpriteFont>(
                AssetPaths.Fonts.FontLargeXml, false);

            // Create colors for widgets
            Colors = AssetRepository.Load<SerializableDictionary<String, Color>>(
                AssetPaths.Graphics.ColorsXml, false);

            // Setup critical instances
            MenuFontInstance = new Instance();
            // Both Instances must exist before RefreshColors runs, because it assigns their Color.
            MenuFontInactiveInstance = new Instance();
            // Re-runs RefreshColors whenever the colors asset reloads, so power-level and menu
            // font colors follow edits.
            Colors.OnReload += delegate(
                Asset a, AssetProvider p)
            {
                RefreshColors();
            };
            RefreshColors();

            // Load generic graphics
            spriteSheet = AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.WidgetsXml, false);
            // Nine-patch graphic built from the "MenuDisabled" entry of the widgets sheet.
            MenuTextInactiveGraphic = new NinePatchSpriteComponent(
                spriteSheet, "MenuDisabled");

            // Load databases
            ItemDatabase = new ItemDatabase(AssetRepository);
            MonsterDatabase = new MonsterDatabase(AssetRepository);

            // Preload graphics for unlock widget
            AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.ItemsXml, false);
            // The item sheet and its borders texture are loaded here so OnItemUnlocked can fetch
            // them when an unlock fires.
            AssetRepository.Load<Texture2D>(
                AssetPaths.Graphics.ItemsBordersPng, false);


            // Load assets used in screen shake
            SoundExitClose = AssetRepository.Load<SoundWave>(
                AssetPaths.Sound.ExitCloseWav, false);
            ShakeDamage = AssetRepository.Load<Wrapper<ShakeProperties>>(
                AssetPaths.Graphics.ShakeDamageXml, false);
            ShakeDeath = AssetRepository.Load<Wrapper<ShakeProperties>>(
                AssetPaths.Graphics.ShakeDeathXml, false);

        }

        /// <summary>
        /// Builds the four achievement systems. Item and monster descriptors come from the
        /// databases and common descriptors from an XML asset, each merged with its persisted
        /// status file. Trophies start empty and are filled only when Steam stats arrive.
        /// </summary>
        private void PrepareUnlocks()
        {

            // Semantics:
            //   A unlock = non-repeatable, player-centric (internal), locally co-relevant data
            //   An achievement = repeatable, game-centric, local or globally co-relevant data
            //   A trophy = non-repeatable, platform-centric, globally co-relevant data

            // Setup descriptors and stats related to item, monster and common unlocks
            ItemUnlocks = PrepareUnlocks("ItemUnlocks.xml", 
                ItemDatabase.CreateUnlockDescriptors());
            ItemUnlocks.AchievementUnlocked = OnItemUnlocked;
            MonsterUnlocks = PrepareUnlocks("MonsterUnlocks.xml",
                MonsterDatabase.CreateUnlockDescriptors());
            MonsterUnlocks.AchievementUnlocked = OnMonsterUnlocked;
            // Enabled only after both ItemUnlocks and MonsterUnlocks are assigned, because
            // TryUnlockItem and TryUnlockMonster dereference them.
            CanUnlockItemsAndMonsters = true;
            Asset<AchievementDescriptor[]> commonUnlocksDescriptors =
                AssetRepository.Load<AchievementDescriptor[]>(
                AssetPaths.Unlocks.CommonDescriptorsXml, false);
            CommonUnlocks = PrepareUnlocks("CommonUnlocks.xml",
                (AchievementDescriptor[])commonUnlocksDescriptors);
            CommonUnlocks.AchievementUnlocked = OnCommonFeatureUnlocked;

            // Setup descriptors and stats related to Steam trophies
            TrophyUnlocks = new AchievementSystem(new SteamAchievementPersistencyManager());
            TrophyUnlocks.AchievementUnlocked = OnTrophyUnlocked;
            // Without an initialized Steam service or a logged-on user, no stats are requested,
            // TrophyUnlocks stays empty and gameId keeps Program.AppId.
            if (SteamService.Instance.IsInitialized)
            {
                gameId = new CGameID(SteamUtils.GetAppID());
                if (SteamUser.BLoggedOn())
                {
                    userStatsReceived = Callback<UserStatsReceived_t>.Create(
                        OnUserStatsReceived);
                    // Asynchronous request; its result arrives later through the callback
                    // registered just above.
                    SteamUserStats.RequestCurrentStats();
                }
            }

        }
        /// <summary>
        /// Accepts only stats for this game ID, with an OK result, for the current user. It clears
        /// TrophyUnlocks before refilling it, so a repeated callback rebuilds the list instead of
        /// adding duplicates.
        /// </summary>
        private void OnUserStatsReceived(UserStatsReceived_t userStatsReceived)
        {
            if (SteamService.Instance.IsInitialized && ((ulong)gameId ==
                userStatsReceived.m_nGameID) && (EResult.k_EResultOK ==
                userStatsReceived.m_eResult) && (SteamUser.GetSteamID() ==
                userStatsReceived.m_steamIDUser))
            {
                TrophyUnlocks.Clear();
                bool forcePersistStatus = false;
                Asset<AchievementDescriptor[]> trophyUnlocksDescriptors =
                    AssetRepository.Load<AchievementDescriptor[]>(
                    AssetPaths.Unlocks.TrophyDescriptorsXml, false);
                foreach (AchievementDescriptor descriptor
                    in trophyUnlocksDescriptors.Value)
                {
                    AchievementStatus status = null;
                    AchievementStatus.Counter progress = null;
                    // Reads the stored stat into both counter values. For descriptors with
                    // ResetOnTimeFrameStop, the first value is zeroed and the second keeps the
                    // stored value: a stored 7 gives Counter(0, 7), otherwise Counter(7, 7).
                    if (descriptor.HasCounter)
                    {
                        int achievementCounter = 0, maxAchievementCounter = 0;
                        string statName = SteamAchievementPersistencyManager.GetStatFromDescriptor(
                            descriptor);
                        SteamUserStats.GetStat(statName, out achievementCounter);
                        maxAchievementCounter = achievementCounter;
                        if (descriptor.ResetOnTimeFrameStop)
                        {
                            achievementCounter = 0;
                        }
                        progress = new AchievementStatus.Counter(achievementCounter,
                            maxAchievementCounter);
                    }
                    bool isUnlocked;
                    // If Steam cannot report the achievement, status stays null and
                    // PrepareAchievement builds it from the descriptor alone.
                    if (SteamUserStats.GetAchievement(
                        descriptor.ExternalReference, out isUnlocked))
                    {
                        status = new AchievementStatus(descriptor.ExternalReference,
                            isUnlocked, progress);
                    }
                    Achievement achievement = PrepareAchievement(descriptor,
                        status, ref forcePersistStatus);
                    TrophyUnlocks.Add(achievement);
                }
                // Writes once after the loop, and only if at least one trophy status had to be
                // rebuilt.
                ForcePersistStatus(forcePersistStatus, TrophyUnlocks.PersistencyManager);
            }
        }

        /// <summary>
        /// Loads the saved status array from the file and pairs each descriptor with the status
        /// whose ExternalReference matches. Descriptors without a saved status start fresh, and
        /// saved statuses with no descriptor are left out of the system.
        /// </summary>
        private static AchievementSystem PrepareUnlocks(String filename,
            AchievementDescriptor[] descriptorArray)
        {

            PersistentData<AchievementStatus[]> persistentData =
                CreateUnlocksPersistentData(filename);
            // Must run before persistentData.Value is read in the loop.
            persistentData.Load();

            AchievementStreamPersistencyManager persistencyManager =
                new AchievementStreamPersistencyManager(persistentData);
            bool forcePersistStatus = false;
            AchievementSystem system = new AchievementSystem(persistencyManager);
            foreach (AchievementDescriptor descriptor in descriptorArray)
            {
                AchievementStatus status = FindMatchingStatus(
                    descriptor, persistentData.Value);
                Achievement achievement = PrepareAchievement(descriptor,
                    status, ref forcePersistStatus);
                system.Add(achievement);
            }
            ForcePersistStatus(forcePersistStatus, persistencyManager);
            return system;

        }

        /// <summary>
        /// Builds an achievement from the descriptor and status, or from the descriptor alone when
        /// status is null. The flag is only ever set to true here, never reset, so one repaired
        /// entry makes the caller persist the whole batch.
        /// </summary>
        private static Achievement PrepareAchievement(AchievementDescriptor descriptor,
            AchievementStatus status, ref bool forcePersistStatus)
        {
            Achievement achievement = null;
            if (status != null)
            {
                try
                {
                    achievement = new Achievement(descriptor, status);
                }
                catch (Exception)
                {
                    /*
                     * If exception is being thrown, values on the stream about this
                     * achievement's current status may be malformed. Bogous assumptions
                     * must be done and the achievement must be forcibly persisted
                     * because it will not be forced by the standard callbacks.
                     */

                    bool isUnlocked = status.IsUnlocked;

                    // Keeps only the unlocked bit from the bad status and rebuilds the counter
                    // from the descriptor.
                    achievement = new Achievement(descriptor,
                        new AchievementStatus(descriptor.ExternalReference,
                        isUnlocked,
                        PrepareCorrectStatusCounter(descriptor, isUnlocked)
                        ));
                    forcePersistStatus = true;
                }
            }
            else
            {
                achievement = new Achievement(descriptor);
            }
            return achievement;
        }

        /// <summary>
        /// Returns null when the descriptor has no progress counter. Otherwise an unlocked
        /// achievement gets a full counter and a locked one gets a default counter: with MaxValue
        /// 5, unlocked gives Counter(5, 5).
        /// </summary>
        private static AchievementStatus.Counter PrepareCorrectStatusCounter(
            AchievementDescriptor descriptor, bool isUnlocked)
        {
            if (descriptor.ProgressCounter != null)
            {
                if (isUnlocked)
                {
                    int counter = descriptor.ProgressCounter.MaxValue;
                    return new AchievementStatus.Counter(counter, counter);
                }
                else
                {
                    return new AchievementStatus.Counter();
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan that skips null entries. With duplicate references the first match wins; no
        /// match returns null.
        /// </summary>
        private static AchievementStatus FindMatchingStatus(
            AchievementDescriptor descriptor, AchievementStatus[] statusArray)
        {
            foreach (AchievementStatus status in statusArray)
            {
                if (status != null && status.ExternalReference == descriptor.ExternalReference)
                {
                    return status;
                }
            }
            return null;
        }

        /// <summary>
        /// Opening and closing a session on the manager is the write trigger used here; with force
        /// false nothing is written.
        /// </summary>
        private static void ForcePersistStatus(bool force,
            AchievementPersistencyManager persistencyManager)
        {
            if (force)
            {
                persistencyManager.StartSession();
                persistencyManager.StopSession();
            }
        }

        /// <summary>
        /// If no stored file can be read, the factory supplies an empty status array, so every
        /// descriptor then starts fresh.
        /// </summary>
        private static PersistentData<AchievementStatus[]> CreateUnlocksPersistentData(
            String filename)
        {
            return PersistentData.CreateWithFallbackPaths<AchievementStatus[]>(
                CreatePersistentDataFallbackPaths(filename),
                new SolvaRel.Utility.Xml.XmlFormatter(),
                () => {
                    return ArrayExtension<AchievementStatus>.Empty;
                });
        }

        /// <summary>
        /// Two candidate paths in this order: beside the executable, then in the per-user
        /// application-data folder under Folder.
        /// </summary>
        public static String[] CreatePersistentDataFallbackPaths(String filename)
        {
            return new String[]
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename),
                Path.Combine(PersistentData.GetApplicationDataPath(Folder), filename)
            };
        }

        /// <summary>
        /// Finds the item by the achievement's ExternalReference, shows its sprite tinted with the
        /// item's level color, then adds 1 to the ItemUnlocked trophy event, so item unlocks feed
        /// trophy progress.
        /// </summary>
        private void OnItemUnlocked(String eventName, Achievement achievement)
        {

            Asset<SpriteSheet> spriteSheet = AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.ItemsXml, false);
            Asset<Texture2D> borders = AssetRepository.Load<Texture2D>(
                AssetPaths.Graphics.ItemsBordersPng, false);
            ItemDescriptor descriptor = ItemDatabase.IndexingByName[
                achievement.Descriptor.ExternalReference];

            UnlockSystemWidget.NotifyUnlock(spriteSheet.Value.Texture,
                spriteSheet.Value.SpriteTable[descriptor.Sprite], borders,
                descriptor.LevelColor);

            TrophyUnlocks.FireEvent(UnlockEvent.ItemUnlocked, 1);

        }

        /// <summary>
        /// Same path as OnItemUnlocked but for monster sprites and border color. A monster named
        /// "Boss" also fires BossUnlocked, before the general MonsterUnlocked event.
        /// </summary>
        private void OnMonsterUnlocked(String eventName, Achievement achievement)
        {

            Asset<SpriteSheet> spriteSheet = AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.SpritesXml, false);
            Asset<Texture2D> borders = AssetRepository.Load<Texture2D>(
                AssetPaths.Graphics.SpritesBordersPng, false);
            MonsterDescriptor descriptor = MonsterDatabase.IndexingByName[
                achievement.Descriptor.ExternalReference];

            UnlockSystemWidget.NotifyUnlock(spriteSheet.Value.Texture,
                spriteSheet.Value.SpriteTable[descriptor.Sprite], borders,
                descriptor.BorderColor);

            if (descriptor.Name == "Boss")
            {
                TrophyUnlocks.FireEvent(UnlockEvent.BossUnlocked, 1);
            }
            TrophyUnlocks.FireEvent(UnlockEvent.MonsterUnlocked, 1);

        }

        /// <summary>
        /// Common features have no database entry; the inn sprite is looked up by the descriptor's
        /// Name and shown untinted.
        /// </summary>
        private void OnCommonFeatureUnlocked(String eventName, Achievement achievement)
        {

            Asset<SpriteSheet> spriteSheet = AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.InnXml, false);
            Asset<Texture2D> borders = AssetRepository.Load<Texture2D>(
                AssetPaths.Graphics.InnBordersPng, false);

            UnlockSystemWidget.NotifyUnlock(spriteSheet.Value.Texture,
                spriteSheet.Value.SpriteTable[achievement.Descriptor.Name], borders,
                Color.White);

        }

        /// <summary>
        /// The trophy sprite is looked up by descriptor Name and tinted with the "TrophyUnlocked"
        /// entry of the Colors asset.
        /// </summary>
        private void OnTrophyUnlocked(String eventName, Achievement achievement)
        {

            Asset<SpriteSheet> spriteSheet = AssetRepository.Load<SpriteSheet>(
                AssetPaths.Graphics.TrophiesXml, false);
            Asset<Texture2D> borders = AssetRepository.Load<Texture2D>(
                AssetPaths.Graphics.TrophiesBordersPng, false);

            UnlockSystemWidget.NotifyUnlock(spriteSheet.Value.Texture,
                spriteSheet.Value.SpriteTable[achievement.Descriptor.Name], borders,
                Colors.Value["TrophyUnlocked"]);

        }

        /// <summary>
        /// Adds 1 to the named item event only while CanUnlockItemsAndMonsters is true; otherwise
        /// the event is dropped.
        /// </summary>
        public static void TryUnlockItem(String eventName)
        {

            if (CanUnlockItemsAndMonsters)
            {
                ItemUnlocks.FireEvent(eventName, 1);
            }

        }

        public static void TryUnlockMonster(String eventName)
        {

            if (CanUnlockItemsAndMonsters)
            {
                MonsterUnlocks.FireEvent(eventName, 1);
            }

        }
        
        /// <summary>
        /// Power-level keys fall back to white when absent, but "MenuFont" and "MenuBack" are read
        /// by index, so the colors asset must contain both. The derived "MenuFontInactive" is
        /// written back into the dictionary as the halfway blend: white over black gives a grey
        /// near 128 per channel.
        /// </summary>
        private static void RefreshColors()
        {
            SerializableDictionary<String, Color> colors = Colors.Value;
            RefreshItemPowerLevelColor(0, "ItemPowerLevel0");
            RefreshItemPowerLevelColor(1, "ItemPowerLevel1");
            RefreshItemPowerLevelColor(2, "ItemPowerLevel2");
            RefreshItemPowerLevelColor(3, "ItemPowerLevel3");
            colors["MenuFontInactive"] = Color.Lerp(colors["MenuFont"],
                colors["MenuBack"], 0.5f);
            MenuFontInstance.Color = colors["MenuFont"];
            MenuFontInactiveInstance.Color = colors["MenuFontInactive"];
        }

        private static void RefreshItemPowerLevelColor(int index, string name)
        {
            Color color;
            if (!Colors.Value.TryGetValue(name, out color))
            {
                color = Color.White;
            }
            // index must be 0 to 3, the length of ItemPowerLevelColors.
            ItemPowerLevelColors[index] = color;
        }

        /// <summary>
        /// Puts UI sounds in CategorySound, so the sound volume setting scales them.
        /// </summary>
        private SoundEffectComponent CreateGlobalSoundEffect(String assetName)
        {
            return CreateGlobalSoundEffect(assetName, CategorySound);
        }

        private SoundEffectComponent CreateGlobalSoundEffect(String assetName,
            AudioCategory category)
        {
            return new SoundEffectComponent(
                AssetRepository.Load<SoundWave>(assetName, false),
                CategorySound);
        }

        /// <summary>
        /// Saves settings and custom controls after the base handler, then drops the static
        /// references so that they are released.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
            Settings.Save(false);
            InputControllerComponent.ControlsCustom.Save();

            ControlsBack = null;
            DefaultWidgetStyle = null;
            DefaultFont = null;
            TitleFont = null;
            MenuTextInactiveGraphic = null;
            ItemDatabase = null;
            MonsterDatabase = null;
            ItemUnlocks = null;
            MonsterUnlocks = null;
            CommonUnlocks = null;
            TrophyUnlocks = null;
            UnlockSystemWidget = null;
        }

        protected override void UnloadContent()
        {
            // Cues are cleared before the base unload releases content.
            Music.ClearCues();
            Ambiance.ClearCues();
            base.UnloadContent();
        }

        /// <summary>
        /// In fullscreen modes, uses the desktop display size directly. In windowed mode, starts
        /// from the saved WindowSize and steps down to the largest multiple that fits, with 1 as
        /// the floor. Example: a 1920x1080 display with WindowSize 4 rejects 1920x1080 and settles
        /// on 3, which is 1440x810. The reduced value is not written back to settings.
        /// </summary>
        public static void ChangeScreenSetup(WindowMode windowMode)
        {

            Game game = Instance;
            DisplayMode displayMode = game.GraphicsDevice.DisplayMode;

            if (windowMode.IsFullscreenMode())
            {
                game.ChangeResolution(
                    displayMode.Width, displayMode.Height, windowMode);
                return;
            }

            int windowSize = Settings.Instance.Value.WindowSize;
            while (!IsValidWindowSize(windowSize, displayMode))
            {
                windowSize--;
                if (windowSize <= 1)
                {
                    windowSize = 1;
                    break;
                }
            }

            game.ChangeResolution(
                LogicalViewport.Width * windowSize,
                LogicalViewport.Height * windowSize,
                windowMode);

        }

        /// <summary>
        /// Strict less-than in both dimensions, so a multiple that exactly equals the display size
        /// is rejected.
        /// </summary>
        private static bool IsValidWindowSize(int windowSize, DisplayMode displayMode)
        {
            Viewport viewport = LogicalViewport;
            return viewport.Width * windowSize < displayMode.Width
                && LogicalViewport.Height * windowSize < displayMode.Height;
        }

        /// <summary>
        /// A new back-buffer size changes the viewport, so the off-screen sprite is refitted.
        /// </summary>
        public override void OnResolutionChanged(Size oldResolution, Size newResolution)
        {
            base.OnResolutionChanged(oldResolution, newResolution);
            OnScaleModeChanged(Settings.Instance.Value.ScaleMode);
        }

        /// <summary>
        /// Saves the new mode at once so it survives a restart, then refits the sprite to the new
        /// viewport.
        /// </summary>
        public override void OnWindowModeChanged(WindowMode oldWindowMode, WindowMode newWindowMode)
        {
            base.OnWindowModeChanged(oldWindowMode, newWindowMode);
            PersistentData<Settings> settings =
                Settings.Instance;
            settings.Value.WindowMode = newWindowMode;
            settings.Save();
            OnScaleModeChanged(settings.Value.ScaleMode);
        }

        /// <summary>
        /// Asks the scale mode for the size and position modifiers that fit the 480x270 logical
        /// image into the current viewport, and writes them into the off-screen sprite's Position
        /// and Scale values.
        /// </summary>
        private void OnScaleModeChanged(ViewportScaleMode viewportScaleMode)
        {
            Viewport viewport = Viewport;
            Vector2 sizeModifier, positionModifier;
            viewportScaleMode.CalculateModifiers(
                LogicalResolution.Width, LogicalResolution.Height,
                viewport.Width, viewport.Height,
                out sizeModifier, out positionModifier);
            OffScreenTargetSprite.Instance.Position.Value = positionModifier;
            OffScreenTargetSprite.Instance.Scale.Value = sizeModifier;
        }

        /// <summary>
        /// Any exception from loading the diagnostics font is swallowed and font stays null for the
        /// appearance. Profiles is a new list holding ProfilerTask.Profiles as they are at this
        /// call.
        /// </summary>
        protected override SolvaRel.Diagnostics.Profiling.ProfilerRenderComponent
            CreateProfilerRenderComponent()
        {

            Asset<SpriteFont> font = null;
            try
            {
                font = AssetRepository.Load<SpriteFont>(
                    @"Diagnostics\FontSmall.xml", false);
            }
            catch (Exception) { }
            
            SolvaRel.Diagnostics.Profiling.ProfilerAppearance appearance =
                SolvaRel.Diagnostics.Profiling.ProfilerAppearance.CreateDefaultProfilerTaskAppearance(
                font);

            return new SolvaRel.Diagnostics.Profiling.ProfilerRenderComponent(appearance)
            {
                Instance = new Instance()
                {
                    Position = ProfilerPosition.Wrap()
                },
                Profiles = new List<SolvaRel.Diagnostics.Profiling.Profile>(ProfilerTask.Profiles)
            };

        }

        /// <summary>
        /// Does nothing when screen shake is off in settings. The asset's Value is read at each
        /// call, so a reloaded shake definition takes effect.
        /// </summary>
        public static void StartScreenShake(Asset<Wrapper<ShakeProperties>> shakeEffectAsset)
        {
            if (Settings.Instance.Value.ScreenShake)
            {
                ScreenShake.Start(shakeEffectAsset.Value);
            }
        }
        #endregion

        /// <summary>
        /// Any level outside 0 to 3, such as -1 or 4, gets white.
        /// </summary>
        public static Color GetItemPowerLevelColor(int level)
        {
            if (level >= 0 && level < ItemPowerLevelColors.Length)
            {
                return ItemPowerLevelColors[level];
            }
            else
            {
                return Color.White;
            }
        }

        public OverburdenedGame() : base() { }

    }

}
