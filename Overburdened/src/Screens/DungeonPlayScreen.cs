/*
 * Runs the dungeon part of a play session: it builds each level from a map template, fades between
 * levels, and drives the speech, cut scenes and unlocks tied to each level. Control moves through
 * events. Reaching the end of a level disables input, raises the level number and starts a
 * black-screen fade. The fade's start builds the next level, and its end gives input back and runs
 * that level's timed speech. Level profiles name a timed effect and a trophy by string, which are
 * looked up in two dictionaries filled in the constructor. The boss level ends in a scripted
 * choice between two entities, and each branch is a chain of queued timers that ends in the
 * credits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Services;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Widgets;
using SolvaRel.World;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Widgets;
using Overburdened.World;
using System;
using System.Collections.Generic;
using System.IO;

namespace Overburdened.Screens
{
    /// <summary>
    /// Screen used while the player is inside the dungeon; the inn is a separate screen reached
    /// through LeaveGame.
    /// </summary>
    public class DungeonPlayScreen : GamePlayScreen
    {
        /// <summary>
        /// Used as the top padding of the player status row, as the y of the inventory widget, and
        /// as the upper bound when clamping the x of the player's speech bubble.
        /// </summary>
        public const int PlayerWidgetsVerticalPosition = 15;
        private const string TemplateAssetSearchPattern = "*.tmx";
        /// <summary>
        /// Lower bound for the x tile coordinate used to place the player's speech bubble.
        /// </summary>
        private const int PlayerSpeechMinimumHorizontalCoord = 4;
        /// <summary>
        /// Tile where the trigger entity for the second ending choice is placed once the boss stays
        /// dead.
        /// </summary>
        private static readonly Point LocationRightChoice = new Point(9, 10);
        /// <summary>
        /// One tile above LocationRightChoice, so with (9, 10) the knight of that branch appears at
        /// (9, 9).
        /// </summary>
        private static readonly Point LocationRightCohiceKnight = LocationRightChoice + new Point(0, -1);
        /// <summary>
        /// Cache created from the game's asset repository; it only holds dungeon templates and is
        /// unloaded after each generation.
        /// </summary>
        private SolvaRel.Assets.AssetProvider templateAssetProvider;
        private IRandomNumberService rng;
        private readonly List<string> templateAssetFilenames = new List<string>();
        /// <summary>
        /// Weighted pool of the template paths used by LoadRandomDungeonTemplate; its weights
        /// change after every pick and are reset by each directory scan.
        /// </summary>
        private readonly ProbabilitySumList<string> dungeonTemplateProbabilities = new ProbabilitySumList<string>();



        #region Public Properties

        public DungeonGenerator Generator { get; private set; }
        /// <summary>
        /// True while either the level fade or the leave-game fade is running; PauseGame refuses to
        /// open the pause menu during that time.
        /// </summary>
        public bool IsInTransition => BlackScreenWidget.FadeInOut.IsStarted || BlackScreenLeaveGameWidget.FadeInOut.IsStarted;
        /// <summary>
        /// Reading this rescans the template directory, so it also resets every template weight to
        /// 1; the caller gets a copy of the list.
        /// </summary>
        public IEnumerable<string> TemplateAssetFilenames
        {
            get
            {
                CollectTemplateAssetFilenames();
                return new List<string>(templateAssetFilenames);
            }
        }
        public bool IsCurrentLevelNormalDungeon => Dungeon.CurrentProfile.LevelType == DungeonType.Normal;
        public Asset<SolvaRel.Sound.SoundWave> SoundStairs { get; private set; }
        public Asset<SolvaRel.Sound.SoundWave> SoundStairsBroke { get; private set; }
        public Asset<SolvaRel.Sound.SoundWave> SoundTrapDoor { get; private set; }

        #endregion

        #region Properties

        private BlackScreenWidget BlackScreenWidget { get; set; }
        private LevelNotificationWidget LevelNotificationWidget { get; set; }
        /// <summary>
        /// Callback that CancelCutScene runs after stopping a cut scene; StopCutScene clears it, so
        /// it only lasts for one cut scene.
        /// </summary>
        private Action OnCutSceneCanceled { get; set; }
        private BlackScreenWidget BlackScreenLeaveGameWidget { get; set; }
        private SpeechBubbleWidget SpeechBubblePlayer { get; set; }
        private SpeechBubbleWidget SpeechBubbleShopKeeper { get; set; }
        private SpeechBubbleWidget SpeechBubbleShopKeeperFirst { get; set; }
        private SpeechBubbleWidget SpeechBubbleShopKeeperAngry { get; set; }
        private SpeechBubbleWidget SpeechBubbleKnight { get; set; }
        /// <summary>
        /// Tile where the boss stayed dead; the golden feather, the reborn boss and the toxin
        /// effect all use it.
        /// </summary>
        private Point BuzzardLocation { get; set; }

        #endregion

        #region Timed Effects

        /// <summary>
        /// Maps a profile's TimedEffects string to the speech or cut scene started when that level
        /// begins.
        /// </summary>
        readonly Dictionary<string, Action> timedEffects = new Dictionary<string, Action>();

        #endregion

        #region Trophy Triggers

        /// <summary>
        /// Maps a profile's Trophy string to the unlock fired when that level is generated.
        /// </summary>
        readonly Dictionary<string, Action> trophyTriggers = new Dictionary<string, Action>();

        #endregion

        #region Constructor

        /// <summary>
        /// Both dictionaries are filled with Add, so a repeated key would throw ArgumentException
        /// while the screen is being built.
        /// </summary>
        public DungeonPlayScreen()
        {
            timedEffects.Add("PlayerEnterDungeon", TimedEffectPlayerEnterDungeon);
            timedEffects.Add("PlayerFirstStairs", TimedEffectPlayerFirstStairs);
            timedEffects.Add("PlayerSewers", TimedEffectPlayerSewers);
            timedEffects.Add("PlayerBarracks", TimedEffectPlayerBarracks);
            timedEffects.Add("PlayerVault", TimedEffectPlayerVault);
            timedEffects.Add("PlayerCellar", TimedEffectPlayerCellar);
            timedEffects.Add("PlayerCatacombs", TimedEffectPlayerCatacombs);
            timedEffects.Add("PlayerMausoleum", TimedEffectPlayerMausoleum);
            timedEffects.Add("PlayerTomb", TimedEffectPlayerTomb);
            timedEffects.Add("PlayerFort", TimedEffectPlayerFort);
            timedEffects.Add("PlayerCavern", TimedEffectPlayerCavern);
            timedEffects.Add("PlayerAbyss", TimedEffectPlayerAbyss);
            timedEffects.Add("Shop", TimedEffectShop);
            timedEffects.Add("ShopFirst", TimerEffectShopFirst);

            RegisterTrophyTriggers();
        }

        #endregion

        #region Callback Handling

        /// <summary>
        /// Takes its services once, when the screen is added; OnEnter and level generation depend
        /// on the template cache and the random number service set here.
        /// </summary>
        protected override void OnAdded<TKey>(TKey key)
        {
            base.OnAdded(key);

            SolvaRel.Game game = SolvaRel.Game.Instance;
            templateAssetProvider = game.AssetRepository.CreateCache();
            rng = game.Services.GetService<IRandomNumberService>();
        }

        /// <summary>
        /// Widget creation, event subscription and the first fade happen here. Input stays disabled
        /// until the black screen's Disappear event calls NewDungeonLevelStarted.
        /// </summary>
        protected override void OnEnter()
        {
            // Rescans the templates so every visit to the dungeon starts with equal weights.
            CollectTemplateAssetFilenames();

            // These widgets must exist before PrepareWidgets runs, because PrepareWidgets adds
            // them to the frame.
            LevelNotificationWidget = new LevelNotificationWidget(Assets);
            BlackScreenWidget = new BlackScreenWidget();
            // The fade's two events split each level change: generate when the screen goes dark,
            // hand control back when it clears.
            BlackScreenWidget.FadeOutStarts += NewDungeonLevelReached;
            BlackScreenWidget.Disappear += NewDungeonLevelStarted;

            SoundStairs = Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.StairsWav, false);
            SoundStairsBroke = Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.StairsBrokeWav, false);
            SoundTrapDoor = Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.TrapDoorWav, false);
            
            base.OnEnter();

            Player.EndOfLevelReached += EndOfLevelReached;

            Player.Controller.CanOpenInventory = true;
            Player.InventoryOpened += PlayerInventoryOpened;
            Player.ItemSelectionRequired += PlayerItemSelectionRequired;
            Player.PoisonedForTheFirstTime += HandlePoisonedForTheFirstTime;
            Player.HallucinatingForTheFirstTime += HandleHallucinatingForTheFirstTime;
            
            InventoryComponent inventory = Player.Creature.Inventory;
            inventory.PickupChoiceRequired += PlayerInventoryPickupChoiceRequired;
            inventory.FirstItemPickedUp += HandleFirstItemPickedUp;
            
            Dungeon.ShopKeeper.Angry += HandleSpeechShopKeeperAngry;

            // Disabling input here is balanced by EnablePlayerInput in NewDungeonLevelStarted once
            // the immediate black screen disappears.
            DisablePlayerInput();
            BlackScreenWidget.ActivateImmediate();
            TriggerLevelInfoNotification();
        }

        protected override Asset<TileSet> ProvideDungeonTileSet()
        {
            return Assets.Load<TileSet>(AssetPaths.Graphics.Tiles1Xml, false);
        }

        /// <summary>
        /// Creates the generator bound to the current dungeon and builds the first level with it;
        /// later levels reuse this generator through NewDungeonLevelReached.
        /// </summary>
        protected override void GenerateDungeon()
        {
            Generator = new DungeonGenerator(Dungeon);
            GenerateNewDungeon();
        }

        /// <summary>
        /// Runs when the player reaches the end of a level. It stops any pending speech timers and
        /// bubbles, disables input and moves to the next level number before the fade starts.
        /// </summary>
        private void EndOfLevelReached()
        {
            Timers.CancelAllTimers();
            SpeechBubbles.FadeOutAll();

            AudioSystem.Play(SoundStairs, OverburdenedGame.CategorySound);

            DisablePlayerInput();
            // Only normal levels count toward the player's next-dungeon event; boss and shop
            // levels skip it.
            if (IsCurrentLevelNormalDungeon)
                Player.FireNextDungeonReached();

            // The level number is raised before the transition, so the notification and later
            // generation both read the next level's profile.
            Dungeon.Level++;
            TriggerLevelChangeTransition();
        }

        /// <summary>
        /// Fires when the black screen starts to fade out, while the view is hidden.
        /// </summary>
        private void NewDungeonLevelReached()
        {
            switch (Dungeon.Level)
            {
                // Level 0 generates nothing here and only plays the trap door sound.
                case 0: // just left the inn
                    AudioSystem.Play(SoundTrapDoor, OverburdenedGame.CategorySound);
                    break;
                default:
                    // Any other level gets a new layout. Only normal levels also spawn
                    // hallucinations and raise the entered event; boss and shop levels do neither.
                    GenerateNewDungeon();

                    if (IsCurrentLevelNormalDungeon)
                    {
                        Dungeon.SpawnHallucinations(rng);
                        Player.FireNextDungeonEntered();
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks a template by level type and builds the level from it, then fires the level's
        /// trophy and starts its effects, sounds and music. Normal levels draw a weighted random
        /// template, the boss level loads the fixed boss map, and any other type loads the shop
        /// map.
        /// </summary>
        protected virtual void GenerateNewDungeon()
        {
            DungeonTemplate dungeonTemplate = null;
            DungeonProfile dungeonProfile = Dungeon.CurrentProfile;

            switch (dungeonProfile.LevelType)
            {
                case DungeonType.Normal:
                    dungeonTemplate = LoadRandomDungeonTemplate();
                    break;
                case DungeonType.Boss:
                    dungeonTemplate = templateAssetProvider.Load<DungeonTemplate>(AssetPaths.Entities.BossTmx);
                    break;
                default:
                    dungeonTemplate = templateAssetProvider.Load<DungeonTemplate>(AssetPaths.Entities.ShopTmx);
                    break;
            }

            // The template cache is unloaded right after generation, so templates are loaded again
            // on each call.
            Generator.Generate(Assets, dungeonTemplate, dungeonProfile);
            templateAssetProvider.Unload();

            TriggerTrophyUnlocks();

            // Only the boss level installs the StayDead callback that starts the ending choice.
            if (dungeonProfile.LevelType == DungeonType.Boss)
                Buzzard.StayDead = HandleBuzzardStayDead;

            // Puffs smoke on the player's spawn tile to hide the player's appearance.
            Dungeon.Effects.CreateEffect(Player.Creature.Point.Point, "Smoke");

            // Level 0 gets the intact stairs sound, every later level the broken stairs sound.
            switch (Dungeon.Level)
            {
                case 0:
                    AudioSystem.Play(SoundStairs, OverburdenedGame.CategorySound);
                    break;
                default:
                    AudioSystem.Play(SoundStairsBroke, OverburdenedGame.CategorySound);
                    break;
            }

            PlayLoop(OverburdenedGame.Music, dungeonProfile.Music, MusicDirectory);
            PlayLoop(OverburdenedGame.Ambiance, dungeonProfile.Ambiance, AmbianceDirectory);
        }

        /// <summary>
        /// A blank Trophy does nothing; a non-blank name not registered in RegisterTrophyTriggers
        /// throws KeyNotFoundException.
        /// </summary>
        private void TriggerTrophyUnlocks()
        {
            string trophy = Dungeon.CurrentProfile.Trophy;
            if (!string.IsNullOrWhiteSpace(trophy))
                trophyTriggers[trophy]();
        }

        /// <summary>
        /// Normal levels use the full fade and every other type the short one; in both cases the
        /// level info banner is shown.
        /// </summary>
        private void TriggerLevelChangeTransition()
        {
            if (IsCurrentLevelNormalDungeon)
                BlackScreenWidget.Activate();
            else BlackScreenWidget.ActivateShort();

            TriggerLevelInfoNotification();
        }

        /// <summary>
        /// Shows the banner only when the profile has a non-blank NameId.
        /// </summary>
        private void TriggerLevelInfoNotification()
        {
            string entering, levelInfo;
            DungeonProfile profile = Dungeon.CurrentProfile;
            if (TryGetLocalizedLevelInfo(profile.NameId, out entering, out levelInfo))
                LevelNotificationWidget.NotifyLevelInfo(entering, levelInfo);
        }

        /// <summary>
        /// Returns false with both outputs null when nameId is blank. Otherwise it reads the
        /// "Entering" text and the named entry from Levels.resx.
        /// </summary>
        public bool TryGetLocalizedLevelInfo(string nameId, out string entering, out string levelInfo)
        {
            entering = null;
            levelInfo = null;
            DungeonProfile profile = Dungeon.CurrentProfile;
            if (!string.IsNullOrWhiteSpace(nameId))
            {
                var strings = FallbackStringTable.Load(Assets, "Levels.resx");
                entering = strings.GetString("Entering");
                string name = strings.GetString(nameId);
                // The name entry is used as a format string filled with the current profile's
                // NameIndex, not with anything taken from nameId. For example, an entry "Cellar
                // {0}" with NameIndex 3 gives "Cellar 3".
                levelInfo = string.Format(name, profile.NameIndex);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// End of a level change. It returns the input taken away when the fade began, puffs smoke
        /// around the player and starts the level's timed speech.
        /// </summary>
        private void NewDungeonLevelStarted()
        {
            EnablePlayerInput();
            CreateNineTileEffect(Player.Creature.Point.Point, "SmokeSmall", "SmokeTiny");
            TriggerTimedEffects();
        }

        /// <summary>
        /// A blank TimedEffects value does nothing; a non-blank name missing from timedEffects
        /// throws KeyNotFoundException.
        /// </summary>
        private void TriggerTimedEffects()
        {
            string timer = Dungeon.CurrentProfile.TimedEffects;
            if (!string.IsNullOrWhiteSpace(timer))
                timedEffects[timer]();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Opening is refused when CanOpenInventory is false, even though the player controller
        /// allows the request.
        /// </summary>
        private void PlayerInventoryOpened()
        {
            if (CanOpenInventory)
                ScreenManager.PushStateValue("InventoryMenu");
        }

        /// <summary>
        /// Hands the offered item and the entity it came from to the choice menu before that menu
        /// is pushed, so the menu can read them as soon as it opens.
        /// </summary>
        private void PlayerInventoryPickupChoiceRequired(ItemDescriptor itemDescriptor, SolvaRel.Framework.EntityBase entity)
        {
            var choiceMenu = ScreenManager.GetStateValue("ChoiceMenu") as ChoiceMenuScreen;
            choiceMenu.ItemDescriptor = itemDescriptor;
            choiceMenu.PickupEntity = entity;
            ScreenManager.PushStateValue("ChoiceMenu");
        }

        /// <summary>
        /// Only treasury mode opens the treasury menu; in other modes the request is ignored.
        /// </summary>
        private void PlayerItemSelectionRequired(int level, SolvaRel.Framework.EntityBase pickupEntity)
        {
            if (Dungeon.Mode.IsTreasury)
            {
                var treasury = ScreenManager.GetStateValue("TreasuryMenu") as TreasuryMenuScreen;
                treasury.ItemLevel = level;
                treasury.PickupEntity = pickupEntity;
                ScreenManager.PushStateValue("TreasuryMenu");
            }
        }

        /// <summary>
        /// Creates the speech bubbles, player status widgets, notifications, both black screens and
        /// the back-button handler, and adds them to the frame.
        /// </summary>
        protected override void PrepareWidgets(CompositeWidget frameWidget)
        {
            SpeechBubblePlayer = new SpeechBubbleWidget(Assets, Player);
            // The player bubble hides on input outside cut scenes; StartCutScene and StopCutScene
            // switch this off and on again.
            SpeechBubblePlayer.FadeInOut.AutoHideOnInput = true;

            SpeechBubbleShopKeeper = new SpeechBubbleWidget(Assets, Player);
            SpeechBubbleShopKeeperFirst = new SpeechBubbleWidget(Assets, Player);
            // The first-visit and angry shopkeeper bubbles get fixed display times of 3 s and 1 s
            // here, while the player and knight bubbles get their times set on each call.
            SpeechBubbleShopKeeperFirst.FadeInOut.ResetVisibleTime(TimeSpan.FromSeconds(3));
            SpeechBubbleShopKeeperAngry = new SpeechBubbleWidget(Assets, Player);
            SpeechBubbleShopKeeperAngry.FadeInOut.ResetVisibleTime(TimeSpan.FromSeconds(1));
            // The knight bubble is not tied to the player and is placed by tile position in
            // HandleSpeechKnight.
            SpeechBubbleKnight = new SpeechBubbleWidget(Assets, null);
            SpeechBubbleKnight.FadeInOut.AutoHideOnInput = false;

            CreatePlayerWidgets(frameWidget);

            var pickupNotificationWidget = new ItemPickupNotificationWidget(Assets);
            Player.Creature.Inventory.ItemPickupNotification = pickupNotificationWidget;

            frameWidget.Add(pickupNotificationWidget);
            frameWidget.Add(BlackScreenWidget);
            frameWidget.Add(LevelNotificationWidget);

            // A second black screen used only for leaving to the inn; its fade-out start calls
            // LeaveGame.
            BlackScreenLeaveGameWidget = new BlackScreenWidget();
            BlackScreenLeaveGameWidget.FadeOutStarts += LeaveGame;
            frameWidget.Add(BlackScreenLeaveGameWidget);

            frameWidget.Add(CreateBackInputWidget(PauseGame));
        }

        /// <summary>
        /// Handles the back input. During a cut scene it cancels the scene. Outside one, it opens
        /// the pause menu unless a fade is running or the player is staying dead. It returns true
        /// whenever it did one of these things.
        /// </summary>
        private bool PauseGame()
        {
            if (IsInCutScene)
            {
                CancelCutScene();
                return true;
            }
            if (!IsInTransition && !Player.IsStayingDead)
            {
                ScreenManager.PushStateValue("PauseMenu");
                return true;
            }
            return false; ;
        }

        /// <summary>
        /// Starts the return to the inn: it stops timers and any running level fade, then plays the
        /// short leave fade, whose start calls LeaveGame.
        /// </summary>
        public void StartLeavingGame()
        {
            Timers.CancelAllTimers();
            // A running level fade would otherwise later call NewDungeonLevelStarted. Cancelling
            // it skips that call, so the input it would have re-enabled is enabled here instead.
            if (BlackScreenWidget.FadeInOut.IsStarted)
            {
                BlackScreenWidget.FadeInOut.Cancel();
                LevelNotificationWidget.LevelWidget.FadeInOut.Cancel();
                EnablePlayerInput();
            }
            // Input stays disabled until LeaveGame re-enables it when the fade starts.
            DisablePlayerInput();
            BlackScreenLeaveGameWidget.ActivateShort();

            SpeechBubbles.FadeOutAll();
        }

        /// <summary>
        /// Pops screens down to the inn play screen and tells it the player is returning.
        /// </summary>
        private void LeaveGame()
        {
            EnablePlayerInput();
            ScreenManager.PopStateUntil("InnPlay");
            var innPlay = ScreenManager.CurrentValue as InnPlayScreen;
            innPlay.ReEnteringTheInn();
        }

        #endregion

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Releases the sounds, widgets and generator created for this visit and detaches the
        /// inventory and end-of-level handlers. It also re-enables input if a level fade was still
        /// running, since that fade's Disappear handler will not run.
        /// </summary>
        protected override void OnExit()
        {
            SoundStairs = null;
            SoundStairsBroke = null;
            SoundTrapDoor = null;

            if (BlackScreenWidget.FadeInOut.IsStarted)
                EnablePlayerInput();
            BlackScreenWidget = null;
            LevelNotificationWidget = null;

            Player.InventoryOpened -= PlayerInventoryOpened;
            Player.Controller.CanOpenInventory = false;

            Player.EndOfLevelReached -= EndOfLevelReached;

            SpeechBubblePlayer = null;
            SpeechBubbleShopKeeper = null;
            SpeechBubbleShopKeeperFirst = null;
            SpeechBubbleShopKeeperAngry = null;
            SpeechBubbleKnight = null;

            base.OnExit();

            templateAssetFilenames.Clear();
            Generator = null;
        }

        private void CollectTemplateAssetFilenames()
        {
            string assetsDirectory = Path.Combine("Assets", "Dungeons");
            templateAssetFilenames.Clear();
            templateAssetFilenames.AddRange(Directory.GetFiles(assetsDirectory, TemplateAssetSearchPattern));
            templateAssetFilenames.Sort();
            for (int i = 0; i < templateAssetFilenames.Count; ++i)
                templateAssetFilenames[i] = Path.Combine("Dungeons", Path.GetFileName(templateAssetFilenames[i]));
            dungeonTemplateProbabilities.Clear();
            foreach (string filePath in templateAssetFilenames)
                dungeonTemplateProbabilities.Add(filePath, 1u);
        }

        /// <summary>
        /// Draws a weighted index, then sets that template's weight to 0 and adds 1 to the weight
        /// of every other entry. With three templates at 1, 1, 1, picking the first gives 0, 2, 2.
        /// Picking the third next gives 1, 3, 0. A template can't be picked twice in a row, and
        /// ones left unpicked become more likely.
        /// </summary>
        private DungeonTemplate LoadRandomDungeonTemplate()
        {
            int index = rng.NextProbableIndex(dungeonTemplateProbabilities);
            string template = dungeonTemplateProbabilities[index].Item;
            if (dungeonTemplateProbabilities.Count > 0)
            {
                dungeonTemplateProbabilities[index] = new Probability<string>(template, 0u);
                for (int i = 0; i < dungeonTemplateProbabilities.Count; ++i)
                    if (i != index)
                    {
                        Probability<string> probability = dungeonTemplateProbabilities[i];
                        if (probability.ProbabilityValue != 0u)
                            Math.Min(probability.ProbabilityValue * 2u, 1024u);
                        dungeonTemplateProbabilities[i] = new Probability<string>(probability.Item, probability.ProbabilityValue + 1u);
                    }
            }

            return templateAssetProvider.Load<DungeonTemplate>(template);
        }

        /// <summary>
        /// Builds the top-left row with gold, the five attributes and the health bar, and places
        /// the inventory at a fixed position on the same top line.
        /// </summary>
        private void CreatePlayerWidgets(CompositeWidget frameWidget)
        {
            var attributesWidget = new ListWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal,
            };
            attributesWidget.Add(CreateAttributeWidget(AttributeType.Attack));
            attributesWidget.Add(CreateAttributeWidget(AttributeType.Defense));
            attributesWidget.Add(CreateAttributeWidget(AttributeType.Vitality));
            attributesWidget.Add(CreateAttributeWidget(AttributeType.Speed));
            attributesWidget.Add(CreateAttributeWidget(AttributeType.Luck));
            var playerAttributesWidget = new ListWidget()
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft,
                MeasureTypes = MeasureTypes.WrapContent,
                Orientation = ListWidgetOrientation.Horizontal,
                Padding = Padding.ForTop(PlayerWidgetsVerticalPosition),
            };
            CreatureComponent creature = Player.Creature;
            playerAttributesWidget.Add(new GoldWidget(Assets, Player));
            playerAttributesWidget.Add(attributesWidget);

            var healthWidget = new HealthBarWidget(Assets, creature.Health);
            healthWidget.Padding = Padding.ForTop(4);
            playerAttributesWidget.Add(healthWidget);
            frameWidget.Add(playerAttributesWidget);

            // Fixed screen x of 432, with the same top offset as the status row.
            frameWidget.Add(new InventoryWidget(Assets, creature.Inventory)
            {
                AbsolutePosition = new Point(432, PlayerWidgetsVerticalPosition),
            });
        }

        private AttributeWidget CreateAttributeWidget(AttributeType attributeType)
        {
            return new AttributeWidget(Assets, Player.Creature, attributeType);
        }
        
        #region Timed Effect Callbacks

        /// <summary>
        /// The timed-effect callbacks below each queue one player line, using the key as the speech
        /// id, a display time in seconds and the 0.25 s default delay. PlayerAbyss is the exception
        /// because it runs a timed cut scene.
        /// </summary>
        private void TimedEffectPlayerEnterDungeon()
        {
            TimedPlayerSpeech("PlayerEnterDungeon", 3);
        }

        private void TimedEffectPlayerFirstStairs()
        {
            TimedPlayerSpeech("PlayerFirstStairs", 3.5);
        }

        private void TimedEffectPlayerSewers()
        {
            TimedPlayerSpeech("PlayerSewers", 2.75);
        }

        private void TimedEffectPlayerBarracks()
        {
            TimedPlayerSpeech("PlayerBarracks", 3);
        }

        private void TimedEffectPlayerVault()
        {
            TimedPlayerSpeech("PlayerVault", 3.5);
        }

        private void TimedEffectPlayerCellar()
        {
            TimedPlayerSpeech("PlayerCellar", 1.75);
        }

        private void TimedEffectPlayerCatacombs()
        {
            TimedPlayerSpeech("PlayerCatacombs", 3.25);
        }

        private void TimedEffectPlayerMausoleum()
        {
            TimedPlayerSpeech("PlayerMausoleum", 3.5);
        }

        private void TimedEffectPlayerTomb()
        {
            TimedPlayerSpeech("PlayerTomb", 2.5);
        }

        private void TimedEffectPlayerFort()
        {
            TimedPlayerSpeech("PlayerFort", 2.5);
        }

        private void TimedEffectPlayerCavern()
        {
            TimedPlayerSpeech("PlayerCavern", 3.5);
        }

        /// <summary>
        /// Boss-level intro cut scene on one timeline: first line at 0.75 s for 3.5 s, scream from
        /// 3 s to 4.5 s, second line at 5.75 s for 3.75 s, spell cast at 8 s and the end of the
        /// scene at 11 s.
        /// </summary>
        private void TimedEffectPlayerAbyss()
        {
            // If the player cancels, the queued timers are dropped, so this callback makes sure
            // the scream-finished step still runs.
            StartCutScenePrepared(EnsureBuzzardScreamFinished);

            TimedPlayerSpeech("PlayerAbyss1", 3.5, 0.75);

            Timers.QueueTimer(TimeSpan.FromSeconds(3), TimerBuzzardScreamStart);
            Timers.QueueTimer(TimeSpan.FromSeconds(4.5), TimerBuzzardScreamFinished);

            TimedPlayerSpeech("PlayerAbyss2", 3.75, 5.75);
            
            Timers.QueueTimer(TimeSpan.FromSeconds(8), TimerStartSpellCast);

            Timers.QueueTimer(TimeSpan.FromSeconds(11), TimedEffectPlayerAbyssFinished);
        }

        /// <summary>
        /// Calls the timer callback directly, with no timer, so that a cancelled intro still
        /// reaches the scream-finished step.
        /// </summary>
        private void EnsureBuzzardScreamFinished()
        {
            TimerBuzzardScreamFinished(null);
        }

        private void TimedEffectPlayerAbyssFinished(TimerComponent t)
        {
            StopCutScene();
        }

        /// <summary>
        /// Runs when the boss stays dead. It starts a cut scene and clears the Buzzard reference.
        /// It offers two choices: a golden feather where the boss fell and a trigger tile at
        /// LocationRightChoice. The scene stops after 6 s, letting the player walk to one of them.
        /// </summary>
        private void HandleBuzzardStayDead(Point buzzardLocation)
        {
            StartCutScenePrepared();
            BuzzardLocation = buzzardLocation;
            Buzzard = null;

            var goldenFeather = InteractionComponent.CreateWorldEntity(
                "GoldenFeatherEntity",
                null,
                HandleGoldenFeatherPickup,
                buzzardLocation,
                Assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml),
                Assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng),
                "GoldenFeather");
            // The feather replaces whatever entity was on the boss's tile.
            Dungeon.Entities[BuzzardLocation] = goldenFeather;

            var choice = InteractionComponent.CreateTriggerEntity(
                "RightChoiceEntity",
                null,
                HandleRightChoice,
                LocationRightChoice);
            Dungeon.Entities[LocationRightChoice] = choice;
            
            Dungeon.Effects.CreateEffect(LocationRightChoice, "Smoke");
            TimedPlayerSpeech("PlayerShinyArtifacts", 3.75, 1.5);
            Timers.QueueTimer(TimeSpan.FromSeconds(6), TimerBuzzardDeathFinished);
        }

        private void TimerBuzzardDeathFinished(TimerComponent t)
        {
            StopCutScene();
        }

        /// <summary>
        /// Feather branch: the player takes it, so RightChoice is false. Cancelling this cut scene
        /// skips straight to HandleGameFinished.
        /// </summary>
        private void HandleGoldenFeatherPickup(PlayerComponent player)
        {
            StartCutScenePrepared(HandleGameFinished);

            Player.RightChoice = false;

            // Removes the feather from the map at once; the boss reappears on this tile 5 s later.
            Dungeon.Entities[BuzzardLocation] = null;
            TimedPlayerSpeech("PlayerGoldenFeatherPickup", 3.75, 0.5);

            Timers.QueueTimer(TimeSpan.FromSeconds(5), TimerGoldenFeatherTakeOver);
        }

        /// <summary>
        /// Recreates the boss on the feather tile from the monster entry named "Boss" and plays the
        /// fear effect. Relative to this call, the spell cast comes at 2 s, the knight's smoke at 4
        /// s and the knight itself at 5 s.
        /// </summary>
        private void TimerGoldenFeatherTakeOver(TimerComponent t)
        {
            MonsterDescriptor buzzardDescriptor = Dungeon.MonsterDatabase.IndexingByName["Boss"];
            Buzzard = Dungeon.CreateMonster(BuzzardLocation, buzzardDescriptor);

            // Moves the player to (-1, -1), a tile outside the map, so the player disappears from
            // view.
            Player.Creature.Point.Point = new Point(-1, -1);

            Dungeon.Effects.CreateEffect(BuzzardLocation, "Toxin");
            AudioSystem.Play(Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.EffectFearWav), OverburdenedGame.CategorySound);
            Timers.QueueTimer(TimeSpan.FromSeconds(2), TimerStartSpellCast);

            Timers.QueueTimer(TimeSpan.FromSeconds(4), TimerGoldenFeatherKnightDescends);
            Timers.QueueTimer(TimeSpan.FromSeconds(5), TimerGoldenFeatherKnightEnters);
        }

        private void TimerGoldenFeatherKnightDescends(TimerComponent t)
        {
            HandleKnightDescends(LocationRightChoice);
        }

        private void TimerGoldenFeatherKnightEnters(TimerComponent t)
        {
            HandleKnightEnters(LocationRightChoice, false);

            Timers.QueueTimer(TimeSpan.FromSeconds(2.5), TimerGoldenFeatherKnightSpeech);
        }

        private void TimerGoldenFeatherKnightSpeech(TimerComponent t)
        {
            HandleSpeechKnight(LocationRightChoice, "PlayerAbyss1", TimeSpan.FromSeconds(3.5));
            Timers.QueueTimer(TimeSpan.FromSeconds(5), TimerGameFinished);
        }

        /// <summary>
        /// Second choice branch: draws the player's sword and sets RightChoice to true. The knight
        /// arrives one tile above the trigger, with smoke at 3 s and the knight at 4 s. Cancelling
        /// also goes to HandleGameFinished.
        /// </summary>
        private void HandleRightChoice(PlayerComponent player)
        {
            StartCutScenePrepared(HandleGameFinished);

            Player.ToggleSword(true);

            Player.RightChoice = true;
            TimedPlayerSpeech("PlayerRightChoice", 2.25, 0.25);
            Timers.QueueTimer(TimeSpan.FromSeconds(3), TimerRightChoiceKnightDescends);
            Timers.QueueTimer(TimeSpan.FromSeconds(4), TimerRightChoiceKnightEnters);
        }

        private void TimerRightChoiceKnightDescends(TimerComponent t)
        {
            HandleKnightDescends(LocationRightCohiceKnight);
        }

        private void TimerRightChoiceKnightEnters(TimerComponent t)
        {
            HandleKnightEnters(LocationRightCohiceKnight, true);
            Timers.QueueTimer(TimeSpan.FromSeconds(2.5), TimerRightChoiceKnightSpeech);
        }

        private void TimerRightChoiceKnightSpeech(TimerComponent t)
        {
            HandleSpeechKnight(LocationRightCohiceKnight, "KnightRightChoice", TimeSpan.FromSeconds(3));
            Timers.QueueTimer(TimeSpan.FromSeconds(4.5), TimerGameFinished);
        }

        private void HandleKnightDescends(Point coordinate)
        {
            Dungeon.Effects.CreateEffect(coordinate, "Smoke");
            AudioSystem.Play(Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.StairsWav), OverburdenedGame.CategorySound);
        }

        /// <summary>
        /// Places a knight entity with no interaction handler on the tile. The holster flag picks
        /// the sheathed sprite, which the second choice uses, instead of the drawn one used after
        /// the feather.
        /// </summary>
        private void HandleKnightEnters(Point coordinate, bool holster)
        {
            Dungeon.Entities[coordinate] = InteractionComponent.CreateWorldEntity(
                "KnightEntity",
                null,
                null,
                coordinate,
                Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml),
                Assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng),
                (holster ? "KnightSwordInScabbard" : "Knight"));
            CreateNineTileEffect(coordinate, "SmokeSmall", "SmokeTiny");
            AudioSystem.Play(Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.StairsBrokeWav), OverburdenedGame.CategorySound);
        }

        /// <summary>
        /// Queues a player line: after start seconds (0.25 by default), it shows the given speech
        /// for the given number of seconds. Because it goes through Timers, CancelAllTimers drops
        /// lines that have not appeared yet.
        /// </summary>
        private void TimedPlayerSpeech(string speech, double seconds, double start = 0.25)
        {
            Timers.QueueTimer(TimeSpan.FromSeconds(start), t =>
            {
                HandleSpeechPlayer(speech, TimeSpan.FromSeconds(seconds));
            });
        }

        private void HandlePoisonedForTheFirstTime()
        {
            HandleSpeechPlayer("PlayerPoisonedForTheFirstTime", TimeSpan.FromSeconds(3));
        }

        private void HandleHallucinatingForTheFirstTime()
        {
            HandleSpeechPlayer("PlayerHallucinatingForTheFirstTime", TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// The first-pickup line waits 1.75 s, so it comes after the pickup notification.
        /// </summary>
        private void HandleFirstItemPickedUp()
        {
            Timers.StartTimer(TimeSpan.FromSeconds(1.75), t =>
            {
                HandleSpeechPlayer("PlayerFirstItemPickedUp", TimeSpan.FromSeconds(2.75));
            });
        }

        /// <summary>
        /// Places the player bubble near the player and shows it for the given time, by default
        /// fading out other bubbles. It starts a random mumble only if no player speech sound is
        /// already playing.
        /// </summary>
        private void HandleSpeechPlayer(string speechId, TimeSpan visibleInterval, bool fadeOutOthers = true)
        {
            Point playerPointInWorld = Player.Creature.Point.Point;
            // Clamps the bubble's x tile to 4..15 so it stays on screen; x = 2 becomes 4 and x =
            // 20 becomes 15. The player's real position is not changed.
            playerPointInWorld.X = playerPointInWorld.X.Clamp(PlayerSpeechMinimumHorizontalCoord, PlayerWidgetsVerticalPosition);
            Vector2 playerPosition = PointComponent.PointToPosition(playerPointInWorld);
            // From tile row 6 down, the bubble goes above the player; on rows 0 to 5 it goes
            // below, so it is not cut off at the top of the screen.
            if (playerPointInWorld.Y >= 6)
                SpeechBubblePlayer.PositionOnTopOf(playerPosition);
            else SpeechBubblePlayer.PositionToBottomOf(playerPosition);
            SpeechBubblePlayer.FadeInOut.ResetVisibleTime(visibleInterval);
            PushSpeechBubble(SpeechBubblePlayer, speechId, fadeOutOthers);

            // The check stops repeated lines from stacking mumble sounds.
            if (!IsPlayerSpeechSoundPlaying())
                PlaySpeechSound(Player.GetRandomMumbleSound());
        }

        /// <summary>
        /// Shows a knight line above the given tile and plays the first mumbling sound, unless that
        /// sound is already playing.
        /// </summary>
        private void HandleSpeechKnight(Point location, string speechId, TimeSpan visibleInterval)
        {
            SpeechBubbleKnight.PositionOnTopOf(PointComponent.PointToPosition(location));
            SpeechBubbleKnight.FadeInOut.ResetVisibleTime(visibleInterval);
            PushSpeechBubble(SpeechBubbleKnight, speechId);

            Asset<SolvaRel.Sound.SoundWave> sound = Assets.Load<SolvaRel.Sound.SoundWave>(AssetPaths.Sound.Mumbling1Wav);
            if (!AudioSystem.IsPlaying(sound))
                PlaySpeechSound(sound);
        }

        /// <summary>
        /// Shop greeting after 0.5 s. In multi-choice shops it also queues the "ShopWhatever" line
        /// at 3.5 s.
        /// </summary>
        private void TimedEffectShop()
        {
            Timers.StartTimer(TimeSpan.FromSeconds(0.5), t =>
            {
                HandleSpeechShopKeeper(SpeechBubbleShopKeeper, "Shop");
            });

            if (Dungeon.ShopMultiChoice)
                TimerEffectShopWhatever();
        }

        /// <summary>
        /// First shop visit: the normal greeting, plus the "ShopFirst" line at 3.5 s, but only when
        /// the shop is not multi-choice. It shares a bubble and a time slot with "ShopWhatever", so
        /// at most one of the two lines appears.
        /// </summary>
        private void TimerEffectShopFirst()
        {
            TimedEffectShop();

            if (!Dungeon.ShopMultiChoice)
                Timers.StartTimer(TimeSpan.FromSeconds(3.5), t =>
                {
                    HandleSpeechShopKeeper(SpeechBubbleShopKeeperFirst, "ShopFirst", false);
                });
        }

        private void TimerEffectShopWhatever()
        {
            Timers.StartTimer(TimeSpan.FromSeconds(3.5), t =>
            {
                HandleSpeechShopKeeper(SpeechBubbleShopKeeperFirst, "ShopWhatever", false);
            });
        }

        /// <summary>
        /// Shows a shopkeeper bubble above the shopkeeper's current position and plays the
        /// shopkeeper's sound. When fadeOutOthers is false, the earlier greeting stays visible
        /// beside the new bubble.
        /// </summary>
        private void HandleSpeechShopKeeper(SpeechBubbleWidget speechBubbleWidget, string speechId, bool fadeOutOthers = true)
        {
            ShopKeeperComponent shopKeeper = Dungeon.ShopKeeper;
            speechBubbleWidget.PositionOnTopOf(shopKeeper.Point.Position);
            PushSpeechBubble(speechBubbleWidget, speechId, fadeOutOthers);
            shopKeeper.PlaySound();
        }

        /// <summary>
        /// Raised by the shopkeeper's Angry event; the angry bubble is short and does not hide
        /// other bubbles.
        /// </summary>
        private void HandleSpeechShopKeeperAngry(string speechId)
        {
            HandleSpeechShopKeeper(SpeechBubbleShopKeeperAngry, speechId, false);
        }
        #endregion

        #region Timer Callbacks

        /// <summary>
        /// Last timer of both ending branches: it closes the cut scene before the credits are
        /// pushed.
        /// </summary>
        private void TimerGameFinished(TimerComponent t)
        {
            StopCutScene();
            HandleGameFinished();
        }
        
        /// <summary>
        /// Reached from the ending timers or by cancelling an ending cut scene. It fires the
        /// game-complete events and any nightmare or treasury extras, then pushes the credits.
        /// </summary>
        private void HandleGameFinished()
        {
            HandlePlayerGoldUnlock();

            AchievementSystem commonUnlocks = OverburdenedGame.CommonUnlocks;
            AchievementSystem trophyUnlocks = OverburdenedGame.TrophyUnlocks;
            commonUnlocks.FireEvent<UnlockEvent>(UnlockEvent.GameComplete);
            trophyUnlocks.FireEvent<UnlockEvent>(UnlockEvent.GameComplete);
            // A nightmare win fires this trophy on top of the common GameComplete event.
            if (Mode.IsNightmare)
                trophyUnlocks.FireEvent<UnlockEvent>(UnlockEvent.GameCompleteNightmare);
            // Outside treasury mode the unlock windows close at the end of the game. In treasury
            // mode they stay open, and a run that used only random selection earns an extra
            // trophy.
            if (!Mode.IsTreasury)
            {
                commonUnlocks.StopTimeFrame(UnlockTimeFrames.UnlocksAllowed);
                trophyUnlocks.StopTimeFrame(UnlockTimeFrames.UnlocksAllowed);
            }
            else if (Player.OnlyRandomSelection)
                trophyUnlocks.FireEvent<UnlockEvent>(UnlockEvent.TreasuryRandom);

            ScreenManager.PushStateValue("FinishedCreditsMenu");
        }

        #endregion

        /// <summary>
        /// Records what a cancel should run for this cut scene, if anything; passing nothing makes
        /// a cancel just stop it.
        /// </summary>
        private void StartCutScenePrepared(Action onCutSceneCanceled = null)
        {
            OnCutSceneCanceled = onCutSceneCanceled;
            StartCutScene();
        }

        /// <summary>
        /// During cut scenes the player bubble ignores input, so skipping does not hide scripted
        /// lines; StopCutScene turns auto-hide back on.
        /// </summary>
        protected override void StartCutScene()
        {
            base.StartCutScene();
            SpeechBubblePlayer.FadeInOut.AutoHideOnInput = false;
        }

        protected override void StopCutScene()
        {
            base.StopCutScene();
            SpeechBubblePlayer.FadeInOut.AutoHideOnInput = true;
            OnCutSceneCanceled = null;
        }

        /// <summary>
        /// Clears queued steps first so no scripted timer fires after the cancel. The callback is
        /// read before StopCutScene, which clears OnCutSceneCanceled.
        /// </summary>
        private void CancelCutScene()
        {
            Timers.CancelAllTimers();
            Action onCancel = OnCutSceneCanceled;
            StopCutScene();
            onCancel?.Invoke();
        }

        #region Trophies

        /// <summary>
        /// Keys must match the Trophy strings in the dungeon profiles; each one maps to a normal
        /// and a nightmare achievement.
        /// </summary>
        private void RegisterTrophyTriggers()
        {
            trophyTriggers.Add("Cave1", TrophyCave1);
            trophyTriggers.Add("Cave2", TrophyCave2);
            trophyTriggers.Add("Cave3", TrophyCave3);
            trophyTriggers.Add("Cave4", TrophyCave4);
            trophyTriggers.Add("Cave5", TrophyCave5);
            trophyTriggers.Add("Cave6", TrophyCave6);
            trophyTriggers.Add("Cave7", TrophyCave7);
            trophyTriggers.Add("Cave8", TrophyCave8);
            trophyTriggers.Add("Cave9", TrophyCave9);
            trophyTriggers.Add("Cave10", TrophyCave10);
        }

        private void TrophyCave1()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave1, UnlockEvent.AchievementCaveNightmare1);
        }

        private void TrophyCave2()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave2, UnlockEvent.AchievementCaveNightmare2);
        }

        private void TrophyCave3()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave3, UnlockEvent.AchievementCaveNightmare3);
        }

        private void TrophyCave4()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave4, UnlockEvent.AchievementCaveNightmare4);
        }

        private void TrophyCave5()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave5, UnlockEvent.AchievementCaveNightmare5);
        }

        private void TrophyCave6()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave6, UnlockEvent.AchievementCaveNightmare6);
        }

        private void TrophyCave7()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave7, UnlockEvent.AchievementCaveNightmare7);
        }

        private void TrophyCave8()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave8, UnlockEvent.AchievementCaveNightmare8);
        }

        private void TrophyCave9()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave9, UnlockEvent.AchievementCaveNightmare9);
        }

        private void TrophyCave10()
        {
            FireDifficultyDependantTrophyEvent(UnlockEvent.AchievementCave10, UnlockEvent.AchievementCaveNightmare10);
        }

        /// <summary>
        /// Fires exactly one of the two events, picking the nightmare one when the dungeon mode is
        /// nightmare.
        /// </summary>
        private void FireDifficultyDependantTrophyEvent(UnlockEvent normal, UnlockEvent nightmare)
        {
            AchievementSystem trophyUnlocks = OverburdenedGame.TrophyUnlocks;
            if (Dungeon.Mode.IsNightmare)
                trophyUnlocks.FireEvent<UnlockEvent>(nightmare);
            else trophyUnlocks.FireEvent<UnlockEvent>(normal);
        }
        #endregion
    }
}
