/*
 * Builds a fixed tree of asset file paths as string fields, grouped by folder, with one nested
 * static class per folder. Each class joins its parent's RelativePath with its own DirectoryName
 * through Path.Combine. Every file field then joins that RelativePath with a file name, so a path
 * is the chain of root, folder, optional subfolder and file. Each class computes its values once,
 * in its static initializer, no later than the first read of one of its static readonly fields.
 * The separator is that of the platform the program runs on. The Sound class nests three further
 * classes whose paths build on Sound.RelativePath instead of the root.
 */
using System.IO;

// ReSharper disable once CheckNamespace
namespace Overburdened
{
    /// <summary>
    /// Root of the path tree. It holds only constants, so reading a nested class never depends on
    /// an initializer of this outer class.
    /// </summary>
    public static class AssetPaths
    {
        /// <summary>
        /// Inside each nested class, the unqualified name DirectoryName means that class's own
        /// constant, which hides this one. Code inside them that wants this value must write
        /// AssetPaths.DirectoryName.
        /// </summary>
        public const string DirectoryName = "Assets";
        /// <summary>
        /// Start of every chain below: the first-level classes combine it with their folder names,
        /// and the Sound subclasses inherit it through Sound.RelativePath, so editing this one
        /// constant moves every path in the file. Because it is const, its value is copied at
        /// compile time into any other assembly that reads it, so such callers need rebuilding
        /// after a change.
        /// </summary>
        public const string RelativePath = "";

        #region Controls

        /// <summary>
        /// Paths of the XML files under the Controls folder. As in every folder class here, each
        /// file field depends only on RelativePath, so the file fields can be reordered freely, but
        /// RelativePath must stay above them.
        /// </summary>
        public static class Controls
        {
            /// <summary>
            /// Kept const so it can be used in constant expressions such as attribute arguments or
            /// switch cases. The combined paths need a method call, so they can only be static
            /// readonly.
            /// </summary>
            public const string DirectoryName = "Controls";
            /// <summary>
            /// Qualified as AssetPaths.RelativePath because the bare name here would bind to the
            /// field being declared, which is still null while its own initializer runs.
            /// Path.Combine would then throw ArgumentNullException, which surfaces as a
            /// TypeInitializationException on the first use of Controls.
            /// </summary>
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            /// <summary>
            /// Static field initializers run in text order, so RelativePath above is already set
            /// here. If a file field were moved above it, that field would combine a null and the
            /// whole class would fail to initialize. Example: with '/' as the separator, this
            /// yields the Controls path followed by "/ControlsBack.xml".
            /// </summary>
            public static readonly string ControlsBackXml = Path.Combine(RelativePath, "ControlsBack.xml");
            public static readonly string ControlsSelectXml = Path.Combine(RelativePath, "ControlsSelect.xml");
            public static readonly string MenuControlsXml = Path.Combine(RelativePath, "MenuControls.xml");
            public static readonly string PlayerControlsXml = Path.Combine(RelativePath, "PlayerControls.xml");
            public static readonly string ReservedControlsXml = Path.Combine(RelativePath, "ReservedControls.xml");
        }

        #endregion

        #region Dungeons

        /// <summary>
        /// Paths of the .tmx files in the Dungeons folder, one field per numbered file.
        /// </summary>
        public static class Dungeons
        {
            public const string DirectoryName = "Dungeons";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            /// <summary>
            /// The fields are listed in ordinal string order, which puts Dungeon10 through
            /// Dungeon19 before Dungeon1, and Dungeon20 before Dungeon2. The order has no effect on
            /// the values, since each field reads only RelativePath.
            /// </summary>
            public static readonly string Dungeon10Tmx = Path.Combine(RelativePath, "Dungeon10.tmx");
            public static readonly string Dungeon11Tmx = Path.Combine(RelativePath, "Dungeon11.tmx");
            public static readonly string Dungeon12Tmx = Path.Combine(RelativePath, "Dungeon12.tmx");
            public static readonly string Dungeon13Tmx = Path.Combine(RelativePath, "Dungeon13.tmx");
            public static readonly string Dungeon14Tmx = Path.Combine(RelativePath, "Dungeon14.tmx");
            public static readonly string Dungeon15Tmx = Path.Combine(RelativePath, "Dungeon15.tmx");
            public static readonly string Dungeon16Tmx = Path.Combine(RelativePath, "Dungeon16.tmx");
            public static readonly string Dungeon17Tmx = Path.Combine(RelativePath, "Dungeon17.tmx");
            public static readonly string Dungeon18Tmx = Path.Combine(RelativePath, "Dungeon18.tmx");
            public static readonly string Dungeon19Tmx = Path.Combine(RelativePath, "Dungeon19.tmx");
            public static readonly string Dungeon1Tmx = Path.Combine(RelativePath, "Dungeon1.tmx");
            public static readonly string Dungeon20Tmx = Path.Combine(RelativePath, "Dungeon20.tmx");
            public static readonly string Dungeon2Tmx = Path.Combine(RelativePath, "Dungeon2.tmx");
            public static readonly string Dungeon3Tmx = Path.Combine(RelativePath, "Dungeon3.tmx");
            public static readonly string Dungeon4Tmx = Path.Combine(RelativePath, "Dungeon4.tmx");
            public static readonly string Dungeon5Tmx = Path.Combine(RelativePath, "Dungeon5.tmx");
            public static readonly string Dungeon6Tmx = Path.Combine(RelativePath, "Dungeon6.tmx");
            public static readonly string Dungeon7Tmx = Path.Combine(RelativePath, "Dungeon7.tmx");
            public static readonly string Dungeon8Tmx = Path.Combine(RelativePath, "Dungeon8.tmx");
            public static readonly string Dungeon9Tmx = Path.Combine(RelativePath, "Dungeon9.tmx");
        }

        #endregion

        #region Entities

        /// <summary>
        /// Data files under Entities, mixing .tmx maps, .xml tables and one .csv. They are all
        /// combined the same way, whatever their extension.
        /// </summary>
        public static class Entities
        {
            public const string DirectoryName = "Entities";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            /// <summary>
            /// Boss, Buzzard, Inn and Shop share the .tmx extension with the dungeon maps but sit
            /// under Entities, so their paths start from Entities.RelativePath rather than
            /// Dungeons.RelativePath.
            /// </summary>
            public static readonly string BossTmx = Path.Combine(RelativePath, "Boss.tmx");
            public static readonly string BuzzardTmx = Path.Combine(RelativePath, "Buzzard.tmx");
            public static readonly string ChestTypesXml = Path.Combine(RelativePath, "ChestTypes.xml");
            /// <summary>
            /// Path.Combine checks neither the extension nor whether the file exists. A misspelled
            /// name here shows up only when something tries to open the resulting path.
            /// </summary>
            public static readonly string DungeonProfilesCsv = Path.Combine(RelativePath, "DungeonProfiles.csv");
            public static readonly string EffectTypesXml = Path.Combine(RelativePath, "EffectTypes.xml");
            public static readonly string InnTmx = Path.Combine(RelativePath, "Inn.tmx");
            public static readonly string ItemTypesXml = Path.Combine(RelativePath, "ItemTypes.xml");
            public static readonly string MonsterItemTypesXml = Path.Combine(RelativePath, "MonsterItemTypes.xml");
            public static readonly string MonsterTypesXml = Path.Combine(RelativePath, "MonsterTypes.xml");
            public static readonly string PickupTypesXml = Path.Combine(RelativePath, "PickupTypes.xml");
            /// <summary>
            /// Split across two lines only for width. Its initializer runs in the same text-ordered
            /// pass as the single-line fields, after RelativePath.
            /// </summary>
            public static readonly string PlayerStartingAttributesNightmareXml
                = Path.Combine(RelativePath, "PlayerStartingAttributesNightmare.xml");
            public static readonly string PlayerStartingAttributesXml
                = Path.Combine(RelativePath, "PlayerStartingAttributes.xml");
            public static readonly string ShopTmx = Path.Combine(RelativePath, "Shop.tmx");
        }

        #endregion

        #region Fonts

        /// <summary>
        /// Font files come in .png and .xml pairs sharing a stem (FontLarge, FontSmall, FontTiny).
        /// The pairing exists only in the names, since each field is combined on its own, and
        /// renaming one file of a pair does not rename the other.
        /// </summary>
        public static class Fonts
        {
            public const string DirectoryName = "Fonts";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            public static readonly string FontLargePng = Path.Combine(RelativePath, "FontLarge.png");
            public static readonly string FontLargeXml = Path.Combine(RelativePath, "FontLarge.xml");
            public static readonly string FontSmallPng = Path.Combine(RelativePath, "FontSmall.png");
            public static readonly string FontSmallXml = Path.Combine(RelativePath, "FontSmall.xml");
            public static readonly string FontTinyPng = Path.Combine(RelativePath, "FontTiny.png");
            public static readonly string FontTinyXml = Path.Combine(RelativePath, "FontTiny.xml");
        }

        #endregion

        #region Graphics

        /// <summary>
        /// The largest folder class. All of its fields are built in one static-initializer pass,
        /// which runs no later than the first read of any Graphics field. Reading the const
        /// DirectoryName does not trigger that pass, since constants are inlined.
        /// </summary>
        public static class Graphics
        {
            public const string DirectoryName = "Graphics";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            public static readonly string ColorsXml = Path.Combine(RelativePath, "Colors.xml");
            /// <summary>
            /// These DungeonN.xml files are distinct from the DungeonN.tmx files in the Dungeons
            /// folder. The two sets share only a stem and resolve under different folders.
            /// </summary>
            public static readonly string Dungeon1Xml = Path.Combine(RelativePath, "Dungeon1.xml");
            public static readonly string Dungeon2Xml = Path.Combine(RelativePath, "Dungeon2.xml");
            public static readonly string Dungeon3Xml = Path.Combine(RelativePath, "Dungeon3.xml");
            public static readonly string Dungeon4Xml = Path.Combine(RelativePath, "Dungeon4.xml");
            public static readonly string Dungeon5Xml = Path.Combine(RelativePath, "Dungeon5.xml");
            public static readonly string Dungeon6Xml = Path.Combine(RelativePath, "Dungeon6.xml");
            public static readonly string Dungeon7Xml = Path.Combine(RelativePath, "Dungeon7.xml");
            public static readonly string Dungeon8Xml = Path.Combine(RelativePath, "Dungeon8.xml");
            public static readonly string Dungeon9Xml = Path.Combine(RelativePath, "Dungeon9.xml");
            public static readonly string DungeonAXml = Path.Combine(RelativePath, "DungeonA.xml");
            public static readonly string DungeonsXml = Path.Combine(RelativePath, "Dungeons.xml");
            public static readonly string EditorPng = Path.Combine(RelativePath, "Editor.png");
            /// <summary>
            /// Extra dots in a file name such as Inn.Borders.png pass through unchanged.
            /// Path.Combine treats the second argument as one segment and only adds a separator
            /// between the arguments when the first does not already end in one.
            /// </summary>
            public static readonly string InnBordersPng = Path.Combine(RelativePath, "Inn.Borders.png");
            public static readonly string InnPng = Path.Combine(RelativePath, "Inn.png");
            public static readonly string InnTilesXml = Path.Combine(RelativePath, "InnTiles.xml");
            public static readonly string InnXml = Path.Combine(RelativePath, "Inn.xml");
            public static readonly string ItemsBordersPng = Path.Combine(RelativePath, "Items.Borders.png");
            public static readonly string ItemsPng = Path.Combine(RelativePath, "Items.png");
            public static readonly string ItemsXml = Path.Combine(RelativePath, "Items.xml");
            public static readonly string ShakeDamageXml = Path.Combine(RelativePath, "ShakeDamage.xml");
            public static readonly string ShakeDeathXml = Path.Combine(RelativePath, "ShakeDeath.xml");
            public static readonly string SlotsPng = Path.Combine(RelativePath, "Slots.png");
            public static readonly string SlotsXml = Path.Combine(RelativePath, "Slots.xml");
            public static readonly string SpritesBordersPng = Path.Combine(RelativePath, "Sprites.Borders.png");
            public static readonly string SpritesPng = Path.Combine(RelativePath, "Sprites.png");
            public static readonly string SpritesXml = Path.Combine(RelativePath, "Sprites.xml");
            public static readonly string Tiles1Xml = Path.Combine(RelativePath, "Tiles1.xml");
            public static readonly string Tiles2Xml = Path.Combine(RelativePath, "Tiles2.xml");
            public static readonly string Tiles3Xml = Path.Combine(RelativePath, "Tiles3.xml");
            public static readonly string Tiles4Xml = Path.Combine(RelativePath, "Tiles4.xml");
            public static readonly string Tiles5Xml = Path.Combine(RelativePath, "Tiles5.xml");
            public static readonly string Tiles6Xml = Path.Combine(RelativePath, "Tiles6.xml");
            public static readonly string Tiles7Xml = Path.Combine(RelativePath, "Tiles7.xml");
            public static readonly string Tiles8Xml = Path.Combine(RelativePath, "Tiles8.xml");
            public static readonly string Tiles9Xml = Path.Combine(RelativePath, "Tiles9.xml");
            public static readonly string TilesAXml = Path.Combine(RelativePath, "TilesA.xml");
            public static readonly string TilesPng = Path.Combine(RelativePath, "Tiles.png");
            public static readonly string TilesSceneXml = Path.Combine(RelativePath, "TilesScene.xml");
            public static readonly string TitlePng = Path.Combine(RelativePath, "Title.png");
            public static readonly string TitleXml = Path.Combine(RelativePath, "Title.xml");
            public static readonly string TrophiesBordersPng = Path.Combine(RelativePath, "Trophies.Borders.png");
            public static readonly string TrophiesPng = Path.Combine(RelativePath, "Trophies.png");
            public static readonly string TrophiesUnlockedPng = Path.Combine(RelativePath, "Trophies.Unlocked.png");
            public static readonly string TrophiesXml = Path.Combine(RelativePath, "Trophies.xml");
            public static readonly string WidgetsPng = Path.Combine(RelativePath, "Widgets.png");
            public static readonly string WidgetsXml = Path.Combine(RelativePath, "Widgets.xml");
        }

        #endregion

        #region Layouts

        /// <summary>
        /// Layout description files under the Layouts folder, built by the same
        /// RelativePath-then-file pattern.
        /// </summary>
        public static class Layouts
        {
            public const string DirectoryName = "Layouts";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            public static readonly string InventoryXml = Path.Combine(RelativePath, "Inventory.xml");
            public static readonly string SlotSiblingsMappingXml = Path.Combine(RelativePath, "SlotSiblingsMapping.xml");
        }

        #endregion

        #region Music

        /// <summary>
        /// Holds a single music track. Another track needs its own field, combined against
        /// RelativePath below that line.
        /// </summary>
        public static class Music
        {
            public const string DirectoryName = "Music";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            public static readonly string WeirdPlaceOgg = Path.Combine(RelativePath, "WeirdPlace.ogg");
        }

        #endregion

        #region Sound

        /// <summary>
        /// Holds the loose sound files plus three subfolder classes. Its RelativePath is the parent
        /// of theirs, so Sound's initializer is guaranteed to have run before any of Ambiance,
        /// Items or Monsters can read it.
        /// </summary>
        public static class Sound
        {
            public const string DirectoryName = "Sound";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            /// <summary>
            /// The loose sound files come before the nested classes in the text, but nested classes
            /// have separate initializers. Their placement therefore does not affect when these
            /// fields are set.
            /// </summary>
            public static readonly string AttackWav = Path.Combine(RelativePath, "Attack.wav");
            public static readonly string EffectCrippleWav = Path.Combine(RelativePath, "EffectCripple.wav");
            public static readonly string EffectDissolveWav = Path.Combine(RelativePath, "EffectDissolve.wav");
            public static readonly string EffectFearWav = Path.Combine(RelativePath, "EffectFear.wav");
            public static readonly string EffectMissWav = Path.Combine(RelativePath, "EffectMiss.wav");
            public static readonly string EffectResurrectWav = Path.Combine(RelativePath, "EffectResurrect.wav");
            public static readonly string EffectRicochetWav = Path.Combine(RelativePath, "EffectRicochet.wav");
            public static readonly string EffectThornsWav = Path.Combine(RelativePath, "EffectThorns.wav");
            public static readonly string EffectThunderWav = Path.Combine(RelativePath, "EffectThunder.wav");
            public static readonly string EffectTimebendWav = Path.Combine(RelativePath, "EffectTimebend.wav");
            public static readonly string ExitCloseWav = Path.Combine(RelativePath, "ExitClose.wav");
            public static readonly string ExitOpenWav = Path.Combine(RelativePath, "ExitOpen.wav");
            public static readonly string FocusFailWav = Path.Combine(RelativePath, "FocusFail.wav");
            public static readonly string FocusMoveWav = Path.Combine(RelativePath, "FocusMove.wav");
            public static readonly string FocusSelectWav = Path.Combine(RelativePath, "FocusSelect.wav");
            public static readonly string FocusSliderWav = Path.Combine(RelativePath, "FocusSlider.wav");
            public static readonly string ItemMenuWav = Path.Combine(RelativePath, "ItemMenu.wav");
            public static readonly string ItemPickupWav = Path.Combine(RelativePath, "ItemPickup.wav");
            public static readonly string ItemPotionWav = Path.Combine(RelativePath, "ItemPotion.wav");
            public static readonly string ItemSwapWav = Path.Combine(RelativePath, "ItemSwap.wav");
            public static readonly string Mumbling1Wav = Path.Combine(RelativePath, "Mumbling1.wav");
            public static readonly string Mumbling2Wav = Path.Combine(RelativePath, "Mumbling2.wav");
            public static readonly string Mumbling3Wav = Path.Combine(RelativePath, "Mumbling3.wav");
            public static readonly string OpenChestEmptyWav = Path.Combine(RelativePath, "OpenChestEmpty.wav");
            public static readonly string OpenChestFailWav = Path.Combine(RelativePath, "OpenChestFail.wav");
            public static readonly string OpenChestWav = Path.Combine(RelativePath, "OpenChest.wav");
            /// <summary>
            /// Two XML files sit among the .wav files in this folder. They are combined exactly
            /// like the sounds, since the extension plays no part in how a path is built.
            /// </summary>
            public static readonly string PickupEffectsXml = Path.Combine(RelativePath, "PickupEffects.xml");
            public static readonly string PickupGoldLargeWav = Path.Combine(RelativePath, "PickupGoldLarge.wav");
            public static readonly string PickupGoldWav = Path.Combine(RelativePath, "PickupGold.wav");
            public static readonly string PickupLuckWav = Path.Combine(RelativePath, "PickupLuck.wav");
            public static readonly string PickupMetalWav = Path.Combine(RelativePath, "PickupMetal.wav");
            public static readonly string PickupPoisonWav = Path.Combine(RelativePath, "PickupPoison.wav");
            public static readonly string PickupSpeedWav = Path.Combine(RelativePath, "PickupSpeed.wav");
            public static readonly string PickupStrengthWav = Path.Combine(RelativePath, "PickupStrength.wav");
            public static readonly string PickupVitalityWav = Path.Combine(RelativePath, "PickupVitality.wav");
            public static readonly string PlayerDeathWav = Path.Combine(RelativePath, "PlayerDeath.wav");
            public static readonly string PlayerHitWallWav = Path.Combine(RelativePath, "PlayerHitWall.wav");
            public static readonly string PlayerHurtWav = Path.Combine(RelativePath, "PlayerHurt.wav");
            public static readonly string PlayerMoveEffectsXml = Path.Combine(RelativePath, "PlayerMoveEffects.xml");
            public static readonly string PlayerMoveGravelWav = Path.Combine(RelativePath, "PlayerMoveGravel.wav");
            public static readonly string PlayerMoveMetalWav = Path.Combine(RelativePath, "PlayerMoveMetal.wav");
            public static readonly string PlayerMoveSplashWav = Path.Combine(RelativePath, "PlayerMoveSplash.wav");
            public static readonly string PlayerMoveTileWav = Path.Combine(RelativePath, "PlayerMoveTile.wav");
            public static readonly string PlayerMoveWav = Path.Combine(RelativePath, "PlayerMove.wav");
            public static readonly string PlayerMumble1Wav = Path.Combine(RelativePath, "PlayerMumble1.wav");
            public static readonly string PlayerMumble2Wav = Path.Combine(RelativePath, "PlayerMumble2.wav");
            public static readonly string PlayerMumble3Wav = Path.Combine(RelativePath, "PlayerMumble3.wav");
            public static readonly string PlayerMumble4Wav = Path.Combine(RelativePath, "PlayerMumble4.wav");
            public static readonly string ScabbardInWav = Path.Combine(RelativePath, "ScabbardIn.wav");
            public static readonly string ScabbardOutWav = Path.Combine(RelativePath, "ScabbardOut.wav");
            public static readonly string StairsBrokeWav = Path.Combine(RelativePath, "StairsBroke.wav");
            public static readonly string StairsWav = Path.Combine(RelativePath, "Stairs.wav");
            public static readonly string TrapDoorWav = Path.Combine(RelativePath, "TrapDoor.wav");

            #region Sound.Ambiance

            /// <summary>
            /// One level deeper than the first-level classes: its chain is root, Sound, Ambiance,
            /// file.
            /// </summary>
            public static class Ambiance
            {
                public const string DirectoryName = "Ambiance";
                /// <summary>
                /// Qualified as Sound.RelativePath for the same reason the first-level classes
                /// qualify AssetPaths.RelativePath: the bare name would be this class's own field,
                /// still null while it is being initialized. Unlike the root constant,
                /// Sound.RelativePath is a static readonly field, so reading it depends on Sound's
                /// initializer having run.
                /// </summary>
                public static readonly string RelativePath = Path.Combine(Sound.RelativePath, DirectoryName);

                /// <summary>
                /// Example: with '/' as the separator, this is Sound.RelativePath followed by
                /// "/Ambiance/Rain.ogg". On Windows, where Path.Combine uses '\', both added
                /// separators become backslashes.
                /// </summary>
                public static readonly string RainOgg = Path.Combine(RelativePath, "Rain.ogg");
            }

            #endregion

            #region Sound.Items

            /// <summary>
            /// Item sound files. Inside Sound, the bare name Items refers to this class, while code
            /// elsewhere reaches it as AssetPaths.Sound.Items.
            /// </summary>
            public static class Items
            {
                public const string DirectoryName = "Items";
                /// <summary>
                /// Uses the same qualified chaining as Ambiance. Moving a file between subfolders
                /// only needs its field moved to the matching class, because each class's
                /// RelativePath supplies the folder part.
                /// </summary>
                public static readonly string RelativePath = Path.Combine(Sound.RelativePath, DirectoryName);

                public static readonly string Armor1Wav = Path.Combine(RelativePath, "Armor1.wav");
                public static readonly string Armor2Wav = Path.Combine(RelativePath, "Armor2.wav");
                public static readonly string AxeWav = Path.Combine(RelativePath, "Axe.wav");
                public static readonly string BearWav = Path.Combine(RelativePath, "Bear.wav");
                public static readonly string Belt1Wav = Path.Combine(RelativePath, "Belt1.wav");
                public static readonly string Belt5Wav = Path.Combine(RelativePath, "Belt5.wav");
                public static readonly string Book5Wav = Path.Combine(RelativePath, "Book5.wav");
                public static readonly string Book8Wav = Path.Combine(RelativePath, "Book8.wav");
                public static readonly string BoxingWav = Path.Combine(RelativePath, "Boxing.wav");
                public static readonly string Bracelet1Wav = Path.Combine(RelativePath, "Bracelet1.wav");
                public static readonly string CannonWav = Path.Combine(RelativePath, "Cannon.wav");
                public static readonly string CardboardWav = Path.Combine(RelativePath, "Cardboard.wav");
                public static readonly string Chains1Wav = Path.Combine(RelativePath, "Chains1.wav");
                public static readonly string Cloth1Wav = Path.Combine(RelativePath, "Cloth1.wav");
                public static readonly string Cloth2Wav = Path.Combine(RelativePath, "Cloth2.wav");
                public static readonly string DaggerWav = Path.Combine(RelativePath, "Dagger.wav");
                public static readonly string DuckWav = Path.Combine(RelativePath, "Duck.wav");
                public static readonly string FlaskWav = Path.Combine(RelativePath, "Flask.wav");
                public static readonly string FungusWav = Path.Combine(RelativePath, "Fungus.wav");
                public static readonly string Gloves1Wav = Path.Combine(RelativePath, "Gloves1.wav");
                public static readonly string HeartbeatWav = Path.Combine(RelativePath, "Heartbeat.wav");
                public static readonly string HelmetWav = Path.Combine(RelativePath, "Helmet.wav");
                public static readonly string HorseWav = Path.Combine(RelativePath, "Horse.wav");
                public static readonly string Jewels2Wav = Path.Combine(RelativePath, "Jewels2.wav");
                public static readonly string Jewels3Wav = Path.Combine(RelativePath, "Jewels3.wav");
                public static readonly string Key1Wav = Path.Combine(RelativePath, "Key1.wav");
                public static readonly string KnifeWav = Path.Combine(RelativePath, "Knife.wav");
                public static readonly string Leather1Wav = Path.Combine(RelativePath, "Leather1.wav");
                public static readonly string Leather2Wav = Path.Combine(RelativePath, "Leather2.wav");
                public static readonly string LuteWav = Path.Combine(RelativePath, "Lute.wav");
                public static readonly string MetalClickWav = Path.Combine(RelativePath, "MetalClick.wav");
                public static readonly string MimicWav = Path.Combine(RelativePath, "Mimic.wav");
                public static readonly string OrbWav = Path.Combine(RelativePath, "Orb.wav");
                public static readonly string ParrotWav = Path.Combine(RelativePath, "Parrot.wav");
                public static readonly string PotWav = Path.Combine(RelativePath, "Pot.wav");
                public static readonly string Ring17Wav = Path.Combine(RelativePath, "Ring17.wav");
                public static readonly string RopeWav = Path.Combine(RelativePath, "Rope.wav");
                public static readonly string RubberGlovesWav = Path.Combine(RelativePath, "RubberGloves.wav");
                public static readonly string Scroll9Wav = Path.Combine(RelativePath, "Scroll9.wav");
                public static readonly string ShieldWav = Path.Combine(RelativePath, "Shield.wav");
                public static readonly string SwishWav = Path.Combine(RelativePath, "Swish.wav");
                public static readonly string Sword1Wav = Path.Combine(RelativePath, "Sword1.wav");
                public static readonly string ThunderWav = Path.Combine(RelativePath, "Thunder.wav");
                public static readonly string Velcro2Wav = Path.Combine(RelativePath, "Velcro2.wav");
                public static readonly string Wood16Wav = Path.Combine(RelativePath, "Wood16.wav");
                public static readonly string Wood4Wav = Path.Combine(RelativePath, "Wood4.wav");
            }

            #endregion

            #region Sound.Monsters

            /// <summary>
            /// Monster sounds in the Monsters subfolder of Sound: death sounds named per monster
            /// kind, plus one hurt sound.
            /// </summary>
            public static class Monsters
            {
                public const string DirectoryName = "Monsters";
                /// <summary>
                /// If this line read AssetPaths.RelativePath instead of Sound.RelativePath, every
                /// field below would resolve to a top-level Monsters folder rather than the one
                /// inside Sound.
                /// </summary>
                public static readonly string RelativePath = Path.Combine(Sound.RelativePath, DirectoryName);

                /// <summary>
                /// Reading any one of these fields initializes all of them together, along with
                /// Monsters.RelativePath, in the order written.
                /// </summary>
                public static readonly string DeathBatWav = Path.Combine(RelativePath, "DeathBat.wav");
                public static readonly string DeathBoarWav = Path.Combine(RelativePath, "DeathBoar.wav");
                public static readonly string DeathBugbearWav = Path.Combine(RelativePath, "DeathBugbear.wav");
                public static readonly string DeathBuzzardWav = Path.Combine(RelativePath, "DeathBuzzard.wav");
                public static readonly string DeathCrabWav = Path.Combine(RelativePath, "DeathCrab.wav");
                public static readonly string DeathElementalWav = Path.Combine(RelativePath, "DeathElemental.wav");
                public static readonly string DeathGoatmanWav = Path.Combine(RelativePath, "DeathGoatman.wav");
                public static readonly string DeathGolemWav = Path.Combine(RelativePath, "DeathGolem.wav");
                public static readonly string DeathLeechWav = Path.Combine(RelativePath, "DeathLeech.wav");
                public static readonly string DeathMummyWav = Path.Combine(RelativePath, "DeathMummy.wav");
                public static readonly string DeathRatWav = Path.Combine(RelativePath, "DeathRat.wav");
                public static readonly string DeathRevenantWav = Path.Combine(RelativePath, "DeathRevenant.wav");
                public static readonly string DeathSkeletonWav = Path.Combine(RelativePath, "DeathSkeleton.wav");
                public static readonly string DeathTenguWav = Path.Combine(RelativePath, "DeathTengu.wav");
                public static readonly string DeathToadWav = Path.Combine(RelativePath, "DeathToad.wav");
                public static readonly string DeathVampireWav = Path.Combine(RelativePath, "DeathVampire.wav");
                public static readonly string DeathZombieWav = Path.Combine(RelativePath, "DeathZombie.wav");
                public static readonly string MonsterHurtWav = Path.Combine(RelativePath, "MonsterHurt.wav");
            }

            #endregion
        }

        #endregion

        #region Strings

        /// <summary>
        /// A single-file folder class, built like the others from the root constant and its own
        /// DirectoryName.
        /// </summary>
        public static class Strings
        {
            public const string DirectoryName = "Strings";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            public static readonly string SteamLanguagesXml = Path.Combine(RelativePath, "SteamLanguages.xml");
        }

        #endregion

        #region Unlocks

        /// <summary>
        /// Descriptor files under Unlocks. Like every class here it is static, so it cannot be
        /// instantiated, and its fields are shared across the process once initialized.
        /// </summary>
        public static class Unlocks
        {
            public const string DirectoryName = "Unlocks";
            public static readonly string RelativePath = Path.Combine(AssetPaths.RelativePath, DirectoryName);

            /// <summary>
            /// The fields are static readonly, so any assignment outside the initializer fails to
            /// compile, and these paths stay fixed for the life of the process once computed.
            /// </summary>
            public static readonly string CommonDescriptorsXml = Path.Combine(RelativePath, "CommonDescriptors.xml");
            public static readonly string TrophyDescriptorsXml = Path.Combine(RelativePath, "TrophyDescriptors.xml");
        }
        #endregion
    }
}
