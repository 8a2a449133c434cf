/*
 * Builds one dungeon level into a DungeonComponent from a template and a profile. Generate clears
 * the target grid, copies the template tiles under an optional random flip, and turns each
 * optional wall into floor or wall. It then adds a random appearance offset to every tile and
 * branches on the level type to place the player, stairs and entities. The dungeon set is applied
 * last. Every template coordinate passes through Transform, which adds the padding and mirrors by
 * the chosen flip, so tiles and entities stay aligned. The shop fields are scratch state, filled
 * and emptied within a single shop generation.
 */
using System;
using System.Collections.Generic;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Microsoft.Xna.Framework;
using Overburdened.Components.Items;
using Overburdened.Screens;
using Overburdened.World;

namespace Overburdened.Components
{
    public class DungeonGenerator
    {
        // position of (0,0) coordinate
        public static readonly Point CoordinatePadding = new Point(2, 1);

        /// <summary>
        /// These match the X and Y of CoordinatePadding: a 16x10 template plus 2 columns on each
        /// side and 1 row above and below gives the 20x12 grid that PrepareTarget allocates.
        /// </summary>
        public const int PaddingLeftRight = 2;
        public const int PaddingTopBottom = 1;

        /// <summary>
        /// Drives every layout and content choice: flip, optional walls, start/end pair, counts,
        /// shuffles and shop picks.
        /// </summary>
        private readonly IRandomNumberGenerator rng;
        /// <summary>
        /// Used only for tile variants and corpse flips; all layout choices come from rng.
        /// </summary>
        private readonly IRandomNumberGenerator appearanceRng;

        /// <summary>
        /// These static fields call Transform, which reads CoordinatePadding, so they must stay
        /// below CoordinatePadding; static initializers run in textual order. They take no flip
        /// because shop levels always keep Flip.None.
        /// </summary>
        private static readonly Point ShopHolsterEnter = Transform(new Point(8, 6));
        private static readonly Point ShopHolsterExit = Transform(new Point(8, 2));
        private static readonly Point ShopTakeOut = Transform(new Point(8, 1));
        /// <summary>
        /// Working copy of the profile's pickup weights for one shop; entries are removed as they
        /// are drawn, and the copy is cleared when the shop is done.
        /// </summary>
        private readonly ProbabilitySumList<string> shopProbabilities = new ProbabilitySumList<string>();
        /// <summary>
        /// Item descriptors already offered in the current item shop, used to avoid offering the
        /// same item twice; cleared at the end of GenerateItemShop.
        /// </summary>
        private readonly HashSet<ItemDescriptor> shopItemsSelected = new HashSet<ItemDescriptor>();

        public DungeonGenerator(DungeonComponent dungeon)
        {
            Throw.ArgumentNull.IsNull(dungeon, "dungeon");

            this.Dungeon = dungeon;
            this.rng = SolvaRel.Game.Instance.Services.GetService<IRandomNumberService>();
            this.appearanceRng = OverburdenedGame.AppearanceRng;
        }

        /// <summary>
        /// The order matters: the grid must be sized and filled before any level generator places
        /// entities on it. Only Normal levels get a random flip; boss, diagnostic and shop layouts
        /// are used as authored.
        /// </summary>
        public void Generate(AssetProvider assets, DungeonTemplate template, DungeonProfile profile)
        {
            var flip = Flip.None;

            if(profile.LevelType == DungeonType.Normal)
                flip = this.rng.NextItem(SolvaRel.Utility.Enum<Flip>.GetValues());

            this.PrepareTarget();
            this.CopyTemplateToTarget(template, flip);
            // Runs after the copy so the random wall choice overwrites the copied cell, and before
            // RandomizeTiles so the chosen IDs 0 and 4 also get a variant offset.
            this.MaterializeOptionalWalls(template, flip);
            this.RandomizeTiles();

            switch(profile.LevelType)
            {
                case DungeonType.Boss:
                    this.GenerateBossLevel(template, profile);
                    break;
                case DungeonType.Diagnostic:
                    this.GenerateDiagnosticLevel(template, profile);
                    break;
                case DungeonType.Normal:
                    this.GenerateDungeonLevel(template, profile, flip);
                    break;
                // Any type other than Boss, Diagnostic or Normal is treated as a shop.
                default:
                    this.GenerateShopLevel(template, profile);
                    break;
            }

            // load after generation, so that the stair will appear on top of everything
            this.Dungeon.ApplySet(assets.Load<DungeonSet>(profile.DungeonSetAssetName));
        }

        /// <summary>
        /// Empties the dungeon and resets the grid to 20x12 zeros. Border cells that the template
        /// never covers stay at base ID 0 before variation.
        /// </summary>
        private void PrepareTarget()
        {
            this.Dungeon.Clear();

            // adjust tile map size
            var grid = this.Dungeon.TileMap.Value.Grid;
            grid.Resize(20, 12);
            grid.Items.SetAllValues(0);
        }

        /// <summary>
        /// Writes each template cell (x 0..15, y 0..9) to its transformed position. For example,
        /// template (0,0) lands at (2,1) with no flip and at (17,1) with a horizontal flip.
        /// </summary>
        private void CopyTemplateToTarget(DungeonTemplate template, Flip flip)
        {
            var map = this.Dungeon.TileMap.Value.Grid;
            var templateMap = template.TileMap.Value.Grid;

            const int width = DungeonTemplate.TileMapWidth;
            const int height = DungeonTemplate.TileMapHeight;

            for(int x = 0; x < width; x++)
                for(int y = 0; y < height; y++)
                    map[Transform(new Point(x, y), flip)] = templateMap[x, y];
        }

        /// <summary>
        /// Each optional wall has an even chance to become base tile 0 or base tile 4; the variant
        /// offset is added later.
        /// </summary>
        private void MaterializeOptionalWalls(DungeonTemplate template, Flip flip)
        {
            var map = this.Dungeon.TileMap.Value.Grid;

            foreach(var coordinate in template.OptionalWallCoordinates)
            {
                if(this.rng.NextBool(0.5))
                    map[Transform(coordinate, flip)] = 0;
                else
                    map[Transform(coordinate, flip)] = 4;
            }
        }

        /// <summary>
        /// Covers every cell of the grid, including the padding border.
        /// </summary>
        private void RandomizeTiles()
        {
            var tileMap = this.Dungeon.TileMap;

            foreach(var index in tileMap.Value.Grid.Items.EnumerateIndices())
                tileMap.Value.Grid[index] = this.RandomizeTile(tileMap.Value.Grid[index]);
        }

        /// <summary>
        /// Adds an offset drawn with NextBelow(4) to the base tile ID.
        /// </summary>
        private int RandomizeTile(int tileId)
        {
            const int randomVariationCount = 4;
            return tileId + this.appearanceRng.NextBelow(randomVariationCount);
        }

        /// <summary>
        /// Shops use the first start/end pair unreversed and place the shopkeeper at the template's
        /// first monster coordinate, with no flip anywhere.
        /// </summary>
        private void GenerateShopLevel(DungeonTemplate template, DungeonProfile profile)
        {
            // set player start and stair end positions
            this.SetFixedStartEndCoordinates(template);

            // setup shopkeeper position
            this.Dungeon.ActivateShopkeeper(Transform(template.MonsterCoordinates[0]));

            // place the sword
            this.Dungeon.PositionHolsterSword(ShopHolsterEnter);
            this.Dungeon.PositionHolsterSword(ShopHolsterExit);
            this.Dungeon.PositionTakeOutSword(ShopTakeOut);

            // Only ItemShop and PickupShop add goods; any other shop type gets only the shopkeeper
            // and the swords.
            switch(profile.LevelType)
            {
                case DungeonType.ItemShop:
                    this.GenerateItemShop(template, profile);
                    break;
                case DungeonType.PickupShop:
                    this.GeneratePickupShop(template, profile);
                    break;
            }
        }

        /// <summary>
        /// Draws ShopChoiceCount names by weight, removing each drawn entry so no pickup is offered
        /// twice. The draws fill consecutive pickup coordinates starting at
        /// GetShopStartingPickupIndex. The profile needs at least ShopChoiceCount entries, and the
        /// template needs startingIndex + ShopChoiceCount pickup coordinates.
        /// </summary>
        private void GeneratePickupShop(DungeonTemplate template, DungeonProfile profile)
        {
            this.CopyShopProbabilities(profile);

            int startingIndex = this.GetShopStartingPickupIndex();

            for(int i = 0; i < this.Dungeon.ShopChoiceCount; ++i)
            {
                int probableIndex = this.rng.NextProbableIndex(this.shopProbabilities);
                var probable = this.shopProbabilities[probableIndex];
                this.shopProbabilities.RemoveAt(probableIndex);

                var descriptor = this.Dungeon.PickupDatabase.IndexingByName[probable.Item];
                var coordinate = template.PickupCoordinates[startingIndex + i];
                var pickup = this.Dungeon.CreatePickup(Transform(coordinate), descriptor);
                pickup.ActivateShopPickup(this.Dungeon.ShopCostReduced, this.Dungeon.ShopCostReducedPercentage);
            }

            // CopyShopProbabilities appends, so the list must be emptied here before the next shop
            // copies into it.
            this.shopProbabilities.Clear();
        }

        /// <summary>
        /// Unlike the pickup shop, this removes a drawn entry only when it is a DustyItem, so other
        /// entries can be drawn again and repeats are handled per concrete item instead.
        /// </summary>
        private void GenerateItemShop(DungeonTemplate template, DungeonProfile profile)
        {
            this.CopyShopProbabilities(profile);

            int startingIndex = this.GetShopStartingPickupIndex();

            for(int i = 0; i < this.Dungeon.ShopChoiceCount; ++i)
            {
                int probableIndex = this.rng.NextProbableIndex(this.shopProbabilities);
                var probable = this.shopProbabilities[probableIndex];
                var descriptor = this.Dungeon.PickupDatabase.IndexingByName[probable.Item];

                // Removing the entry means the same dusty item entry cannot be drawn twice in one
                // shop.
                if (descriptor.Type == PickupType.DustyItem)
                    this.shopProbabilities.RemoveAt(probableIndex);

                var coordinate = template.PickupCoordinates[startingIndex + i];
                var pickup = this.Dungeon.CreatePickup(Transform(coordinate), descriptor);

                // Treasury mode skips duplicate avoidance, so the same item may be offered more
                // than once.
                if(!this.Dungeon.Mode.IsTreasury)
                {
                    // Re-rolls the item properties until the pickup's ItemDescriptor is not yet
                    // offered. A null descriptor is never added to the set, so it never forces a
                    // re-roll.
                    while(shopItemsSelected.Contains(pickup.ItemDescriptor))
                        pickup.ActivateItemTypeProperties();

                    if (pickup.ItemDescriptor != null)
                        shopItemsSelected.Add(pickup.ItemDescriptor);
                }

                pickup.ActivateShopPickup(this.Dungeon.ShopCostReduced, this.Dungeon.ShopCostReducedPercentage);
            }

            this.shopProbabilities.Clear();
            this.shopItemsSelected.Clear();
        }

        /// <summary>
        /// Appends to shopProbabilities, so it relies on the shop methods clearing the list when
        /// they finish.
        /// </summary>
        private void CopyShopProbabilities(DungeonProfile profile)
        {
            foreach(var probable in profile.PickupProbabilities)
                this.shopProbabilities.Add(probable);
        }

        /// <summary>
        /// With an odd choice count the goods start at pickup coordinate 0, otherwise at 3. For
        /// example, 3 choices use indices 0 to 2, while 2 choices use indices 3 and 4.
        /// </summary>
        private int GetShopStartingPickupIndex()
        {
            bool isChoiceOdd = this.Dungeon.ShopChoiceCount % 2 != 0;

            if(isChoiceOdd)
                return 0;
            return 3;
        }

        /// <summary>
        /// Uses the first start/end pair for the player but passes (-2,-2) as the stair end, which
        /// Transform maps to (0,-1), a row above the 20x12 grid. The first 10 pickup coordinates
        /// get large poison potions and the rest get small ones.
        /// </summary>
        private void GenerateBossLevel(DungeonTemplate template, DungeonProfile profile)
        {
            // set player start and stair end positions
            Point startCoordinate, endCoordinate;
            template.StartEndCoordinates[0].GetCoordinates(false, out startCoordinate, out endCoordinate);
            this.SetStartEndCoordinates(startCoordinate, new Point(-2, -2), Flip.None);

            // place poison potions
            var pickupCoordinates = template.PickupCoordinates;

            for(int index = 0; index < pickupCoordinates.Count; ++index)
            {
                var coordinate = template.PickupCoordinates[index];
                var descriptor = this.Dungeon.PickupDatabase.IndexingByName[index < 10 ? "Large Poison Potion" : "Small Poison Potion"];

                this.Dungeon.CreatePickup(Transform(coordinate), descriptor);
            }

            // place Buzzard boss
            var monsterCoordinates = template.MonsterCoordinates;
            var bossCoordinate = monsterCoordinates[0];

            var bossDescriptor = this.Dungeon.MonsterDatabase.IndexingByName["Boss"];
            var bossComponent = this.Dungeon.CreateMonster(Transform(bossCoordinate), bossDescriptor);

            // assign the created boss component
            var screenManager = SolvaRel.Game.Instance.ScreenManager;
            var dungeonScreen = screenManager.GetStateValue("DungeonPlay") as DungeonPlayScreen;
            // Hands the live boss to the play screen through its Buzzard property.
            dungeonScreen.Buzzard = bossComponent;

            // generate dead buzzards
            const int monsterCountBeforeTreasuryMode = 2;
            // Counts the living boss too: the corpse loop starts at index 1, so the base value of
            // 2 yields one corpse.
            int monsterCount = monsterCountBeforeTreasuryMode;

            var achievements = OverburdenedGame.CommonUnlocks;
            string externalReferenceOfTreasuryMode = Enum<Unlocks>.GetName(Unlocks.TreasuryMode);

            foreach(var achievement in achievements)
            {
                if(achievement.Descriptor.ExternalReference == externalReferenceOfTreasuryMode)
                    monsterCount += Math.Max(achievement.Status.ProgressCounter.Value, 0);
            }

            // Caps the count at the number of monster coordinates; 5 with only 4 coordinates
            // becomes 4, giving corpses at indices 1 to 3.
            monsterCount = Math.Min(monsterCount, monsterCoordinates.Count);

            for(int index = 1; index < monsterCount; ++index)
            {
                bossCoordinate = monsterCoordinates[index];

                this.Dungeon.CreateCorpse(
                    Transform(bossCoordinate),
                    "BossDead",
                    this.appearanceRng.NextBool(0.5) ? Flip.Horizontal : Flip.None
                );
            }
        }

        /// <summary>
        /// Pairs the i-th template coordinate with the i-th descriptor of each database in database
        /// order. Each database needs at least as many descriptors as the template has coordinates
        /// of that kind.
        /// </summary>
        private void GenerateDiagnosticLevel(DungeonTemplate template, DungeonProfile profile)
        {
            // set player start and stair end positions
            this.SetFixedStartEndCoordinates(template);

            // bring all chests
            var chestCoordinates = template.ChestCoordinates;

            for(int index = 0; index < chestCoordinates.Count; ++index)
            {
                var coordinate = template.ChestCoordinates[index];
                var descriptor = this.Dungeon.ChestDatabase.Descriptors.Value[index];

                this.Dungeon.CreateChest(Transform(coordinate), descriptor);
            }

            // bring all pickups
            var pickupCoordinates = template.PickupCoordinates;

            for(int index = 0; index < pickupCoordinates.Count; ++index)
            {
                var coordinate = template.PickupCoordinates[index];
                var descriptor = this.Dungeon.PickupDatabase.Descriptors.Value[index];

                this.Dungeon.CreatePickup(Transform(coordinate), descriptor);
            }

            // bring all enemies
            var monsterCoordinates = template.MonsterCoordinates;

            for(int index = 0; index < monsterCoordinates.Count; ++index)
            {
                var coordinate = template.MonsterCoordinates[index];
                var descriptor = this.Dungeon.MonsterDatabase.Descriptors.Value[index];

                this.Dungeon.CreateMonster(Transform(coordinate), descriptor);
            }
        }

        private void SetFixedStartEndCoordinates(DungeonTemplate template)
        {
            Point startCoordinate, endCoordinate;
            template.StartEndCoordinates[0].GetCoordinates(false, out startCoordinate, out endCoordinate);
            this.SetStartEndCoordinates(startCoordinate, endCoordinate);
        }

        /// <summary>
        /// Places entities in this order: start and stairs, chests, pickups, monsters. Each kind
        /// draws from its own coordinate list.
        /// </summary>
        private void GenerateDungeonLevel(DungeonTemplate template, DungeonProfile profile, Flip flip = Flip.None)
        {
            // select start-end coordinates and
            // set player start and stair end positions
            this.SelectStartEndCoordinates(template, flip);

            // put chests
            this.RandomizeChests(template, profile, flip);

            // put pickups
            this.RandomizePickups(template, profile, flip);

            // put monsters
            this.RandomizeMonsters(template, profile, flip);
        }

        /// <summary>
        /// Picks a random pair and a random direction, so either endpoint of the pair can become
        /// the player start.
        /// </summary>
        private void SelectStartEndCoordinates(DungeonTemplate template, Flip flip)
        {
            Point startCoordinate, endCoordinate;
            this.rng
                .NextItem(template.StartEndCoordinates)
                .GetCoordinates(this.rng.NextBool(0.5), out startCoordinate, out endCoordinate);

            this.SetStartEndCoordinates(startCoordinate, endCoordinate, flip);
        }

        /// <summary>
        /// Start and stairs use the same flip as the tiles, so they land on the mirrored layout.
        /// </summary>
        private void SetStartEndCoordinates(Point start, Point end, Flip flip = Flip.None)
        {
            this.Dungeon.Player.Movement.Point = Transform(start, flip);
            this.Dungeon.SetStairsPosition(Transform(end, flip));
        }

        private void RandomizeChests(DungeonTemplate template, DungeonProfile profile, Flip flip)
        {
            // Shuffles the template's own list so that its first chestCount entries are a random
            // subset. The shuffled order stays in the template for later generations.
            this.rng.Shuffle(template.ChestCoordinates);

            // Draws a chest count by weight from the mode, e.g. 0, 1 or 2 with weights 1, 2, 1 for
            // Normal. It is then capped at the available coordinates.
            int chestCount = this.rng.NextProbableItem(this.Dungeon.Mode.ChestCount);
            chestCount = Math.Min(chestCount, template.ChestCoordinates.Count);

            for(int i = 0; i < chestCount; ++i)
            {
                var coordinate = template.ChestCoordinates[i];
                var descriptor = profile.RandomChest(this.Dungeon.ChestDatabase, this.rng);

                this.Dungeon.CreateChest(Transform(coordinate, flip), descriptor);
            }
        }

        private void RandomizePickups(DungeonTemplate template, DungeonProfile profile, Flip flip)
        {
            int pickupCount = this.ShuffleAndRandomizeCount(this.Dungeon.Mode.PickupCount, template.PickupCoordinates);

            for(int i = 0; i < pickupCount; ++i)
            {
                var coordinate = template.PickupCoordinates[i];
                var descriptor = profile.RandomPickup(this.Dungeon.PickupDatabase, this.rng);

                this.Dungeon.CreatePickup(Transform(coordinate, flip), descriptor);
            }
        }

        private void RandomizeMonsters(DungeonTemplate template, DungeonProfile profile, Flip flip)
        {
            int monsterCount = this.ShuffleAndRandomizeCount(this.Dungeon.Mode.MonsterCount, template.MonsterCoordinates);

            for(int i = 0; i < monsterCount; ++i)
            {
                var coordinate = template.MonsterCoordinates[i];
                var descriptor = profile.RandomMonster(this.Dungeon.MonsterDatabase, this.rng);

                this.Dungeon.CreateMonster(Transform(coordinate, flip), descriptor);
            }
        }

        /// <summary>
        /// Shuffles the coordinate list in place, draws a count from the range and caps it at the
        /// list size. For example, a draw of 9 with 7 coordinates returns 7, so callers can index
        /// the first count entries.
        /// </summary>
        private int ShuffleAndRandomizeCount(Range<int> range, IList<Point> collection)
        {
            this.rng.Shuffle(collection);
            int count = range.Random(this.rng);
            return Math.Min(count, collection.Count);
        }

        /// <summary>
        /// Adds the padding, then mirrors within the 20x12 grid: Y becomes 11 - Y and X becomes 19
        /// - X. For example, template (3,4) with Vertical becomes (5,5) and then (5,6); with both
        /// flags it becomes (14,6).
        /// </summary>
        private static Point Transform(Point coordinate, Flip flip = Flip.None)
        {
            var point = coordinate.Add(CoordinatePadding);

            if(flip.HasAll(Flip.Vertical))
                point.Y = 11 - point.Y; // y

            if(flip.HasAll(Flip.Horizontal))
                point.X = 19 - point.X; // x

            return point;
        }

        public DungeonComponent Dungeon { get; private set; }
    }
}
