/*
 * Holds one dungeon floor: a 20 by 12 tile map that starts as all walls, a grid with at most one
 * entity per tile, and pools of chests, pickups, monsters, corpses and hallucinations that are
 * activated onto tiles and recycled off them. Create methods check that a tile is free, take a
 * component from its pool, activate it and record its entity in the grid. Remove methods clear the
 * grid cell and recycle the component. Clear empties every pool and the grid between floors.
 * Update and DrawInstance walk the grid each frame, and the order of the draw calls sets the
 * layering.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components.Items;
using Overburdened.World;

namespace Overburdened.Components {
    public class DungeonComponent : TileMapComponent {
        /// <summary>
        /// The pools' factory lambdas read ItemDatabase and SpriteSheet only when they build a new
        /// component, but both are assigned before the pools are made anyway. Profiles is assigned
        /// through its validating setter, so a null or empty profile asset throws here.
        /// </summary>
        public DungeonComponent(AssetProvider assets, Asset<TileSet> tileSet, ItemDatabase itemDatabase) : base( CreateDefaultTileMap(tileSet) ) {
            Instance = new Instance( InstancePositionReference );
            ItemDatabase = itemDatabase;
            SpriteSheet  = assets.Load<SpriteSheet>( AssetPaths.Graphics.SpritesXml, false );
            Stairs       = StairsComponent.CreateEntity();

            chests    = InitializeChests( assets );
            pickups   = InitializePickups( assets );
            monsters  = InitializeMonsters( assets );
            corpses   = InitializeCorpses();
            hallucinations = InitializeHallucinations( assets );
            ShopKeeper     = ShopKeeperComponent.CreateEntity( assets );
            ShopChoiceCount = DefaultShopChoiceCount;

            holsterSword = InteractionComponent.CreateEntity( "HolsterSword", InteractHolsterSword );
            takeOutSword = InteractionComponent.CreateEntity( "TakeOutSword", InteractTakeOutSword );
            
            MonsterHealthBars = OptionalComponent.Create( new MonsterHealthBarSystem( assets, this ) );
            Effects           = new EffectsSystem( assets );
            Notifications     = new NotificationSystem( assets );
            Profiles          = assets.Load<DungeonProfile[]>( AssetPaths.Entities.DungeonProfilesCsv, false );
        }
        
        /// <summary>
        /// Occupancy map for the tile grid: a null cell is free, and anything else blocks spawning
        /// and creation on that tile.
        /// </summary>
        public readonly Grid2<EntityBase> Entities = new Grid2<EntityBase>( TileMapWidth, TileMapHeight );

        private InteractionResult InteractHolsterSword( PlayerComponent player ) => InteractToggleSwordIf( !player.SwordInScabbard, player );
        private InteractionResult InteractTakeOutSword( PlayerComponent player ) => InteractToggleSwordIf(  player.SwordInScabbard, player );
        
        /// <summary>
        /// A sword interaction toggles the sword only when it is in the wrong state for that
        /// interaction. Holster acts only when the sword is out, and take out acts only when it is
        /// sheathed. Either way the player moves towards the tile.
        /// </summary>
        private InteractionResult InteractToggleSwordIf( bool condition, PlayerComponent player ) {
            if ( condition ) player.ToggleSword();
            return InteractionResult.MoveTowards;
        }

        public void PositionHolsterSword( Point coordinate ) => PositionEntity( coordinate, holsterSword );
        public void PositionTakeOutSword( Point coordinate ) => PositionEntity( coordinate, takeOutSword );

        /// <summary>
        /// Placement is skipped silently when the tile is a wall, occupied, the stairs or the
        /// player's tile. Because that check reads Player, Player must be set first.
        /// </summary>
        private void PositionEntity( Point coordinate, Entity entity ) {
            if ( IsPossibleSpawnPoint( coordinate ) )
                Entities[coordinate] = entity;
        }

        private readonly Entity holsterSword;
        private readonly Entity takeOutSword;

        public const int TileMapWidth  = 20;
        public const int TileMapHeight = 12;

        public const int TileIdWall  = 0;
        public const int TileIdFloor = 4;
        
        public static readonly Vector2 TileDimensions          = Vector2.One * TileSize;
        public static readonly Vector2 TileDimensionsHalf      = TileDimensions / 2;
        public static readonly Vector2 InstancePosition        = new Vector2(0f,-9f);
        public static readonly Wrapper<Vector2> InstancePositionReference = Wrapper.Wrap( InstancePosition );
        
        public const int TileSize = 24;
        
        public ItemDatabase ItemDatabase { get; private set; }
        
        public Asset<SpriteSheet> SpriteSheet { get; private set; }
        
        public StairsComponent Stairs { get; private set; }

        public PlayerComponent Player { get; set; }
 
        public Pool<MonsterComponent> Monsters => monsters;

        public ChestDatabase ChestDatabase { get; private set; }
        
        /// <summary>
        /// Closed chests have their price recalculated only when the value actually changes.
        /// Setting the same value again does no work.
        /// </summary>
        public int ChestCostReduced {
            get => chestCostReduced;
            set {
                var oldValue = ChestCostReduced;
                chestCostReduced = value;
                if ( oldValue != value )
                    RefreshChestCosts();
            }
        }
        
        public int ChestCostReducedPercentage {
            get => chestCostReducedPercentage;
            set {
                var oldValue = ChestCostReducedPercentage;
                chestCostReducedPercentage = value;
                if ( oldValue != value )
                    RefreshChestCosts();
            }
        }
        
        public PickupDatabase PickupDatabase { get; private set; }
        
        public MonsterDatabase MonsterDatabase { get; private set; }
        
        public OptionalComponent<MonsterHealthBarSystem> MonsterHealthBars { get; private set; }
        
        public EffectsSystem Effects { get; private set; }
        
        public NotificationSystem Notifications { get; private set; }

        /// <summary>
        /// Both guards ensure CurrentProfile always has at least one element to index into.
        /// </summary>
        public Asset<DungeonProfile[]> Profiles {
            get => profiles;
            set {
                Throw.ArgumentNull.If( Asset.Null( value ), "Profiles can not be a null asset!" );
                Throw.Argument.If( value.Value.Length == 0, "Profiles length must be at least one!" );
                profiles = value;
            }
        }

        public int Level { get; set; }
        
        /// <summary>
        /// Level is clamped into the profile array, so deeper levels reuse the last profile. With 3
        /// profiles, Level 7 picks index 2 and Level -1 picks index 0. The Math.Max guard keeps the
        /// upper bound at 0 or more.
        /// </summary>
        public DungeonProfile CurrentProfile {
            get {
                var levelClamped = Level.Clamp( 0, Math.Max( 0, Profiles.Value.Length - 1 ) );
                return Profiles.Value[levelClamped];
            }
        }

        public ShopKeeperComponent ShopKeeper { get; private set; }
        
        public int ShopChoiceCount { get; set; }
        
        public int ShopCostReduced { get; set; }
        
        public int ShopCostReducedPercentage { get; set; }
        
        public bool ShopMultiChoice { get; set; }

        /// <summary>
        /// Also creates ChestDatabase as a side effect, so the constructor's call order fills that
        /// property before it is used.
        /// </summary>
        private Pool<ChestComponent> InitializeChests( AssetProvider assets ) {
            ChestDatabase = new ChestDatabase( assets );
            return new Pool<ChestComponent>() { FactoryMethod = () => ChestComponent.CreateEntity( assets, ItemDatabase, this ) };
        }

        private Pool<PickupComponent> InitializePickups( AssetProvider assets ) {
            PickupDatabase = new PickupDatabase( assets );
            return new Pool<PickupComponent>() { FactoryMethod = () => PickupComponent.CreateEntity( assets, this ) };
        }
        
        private Pool<MonsterComponent> InitializeMonsters( AssetProvider assets ) {
            MonsterDatabase = new MonsterDatabase( assets );
            return new Pool<MonsterComponent>() { FactoryMethod = () => MonsterComponent.CreateEntity( assets, this ) };
        }
        
        /// <summary>
        /// Each corpse is a bare sprite on the shared sprite sheet texture with its own position
        /// wrapper, so moving one corpse does not move another.
        /// </summary>
        private PoolComposition<SpriteComponent> InitializeCorpses() => new PoolComposition<SpriteComponent>(
            new Pool<SpriteComponent>() {
                FactoryMethod = () => new SpriteComponent( SpriteSheet.Value.Texture, new Instance( Wrapper.Wrap( Vector2.Zero ) ) )
            },
            true
        );
        
        private Pool<HallucinationComponent> InitializeHallucinations( AssetProvider assets ) {
            // The border texture is loaded once here and its result is discarded. This only makes
            // sure the asset is loaded before any hallucination is built.
            assets.Load<Texture2D>( AssetPaths.Graphics.SpritesBordersPng, false );
            return new Pool<HallucinationComponent>() { FactoryMethod = () => HallucinationComponent.CreateEntity( assets, this ) };
        }

        /// <summary>
        /// The grid is resized first and then filled with TileIdWall, so every cell of a fresh map
        /// is solid until level generation carves floors into it.
        /// </summary>
        private static Asset<TileMap> CreateDefaultTileMap( Asset<TileSet> tileSet ) {
            var asset = new TileMap( tileSet );
            asset.Grid.Resize( TileMapWidth, TileMapHeight );
            
            asset.Grid.Items.SetAllValues( TileIdWall );
            return Asset.Wrap( asset );
        }

        /// <summary>
        /// Reused scratch list that holds pickups until the enumeration of the pool has finished.
        /// </summary>
        private readonly List<PickupComponent> shopPickupsToRecycle = new List<PickupComponent>();
        
        /// <summary>
        /// Reused scratch list for SpawnHallucinations. It is cleared after each use.
        /// </summary>
        private readonly List<Point> possibleSpawnPoints    = new List<Point>();
        
        /// <summary>
        /// The stairs keep the coordinate even when it lies outside the grid. Only a valid
        /// coordinate is also written into Entities, where it makes that tile count as occupied.
        /// </summary>
        public void SetStairsPosition( Point coordinate ) {
            Stairs.Point.Point = coordinate;
            if ( Entities.IsValidIndex( coordinate ) )
                Entities[coordinate] = Stairs.Entity;
        }

        public void ApplySet( DungeonSet dungeonSet ) {
            TileMap.Value.TileSet = dungeonSet.TileSet;
            Stairs.Sprite.Source  = dungeonSet.StairsSprite;
        }

        /// <summary>
        /// Appends matches to the caller's collection without clearing it first. The result is true
        /// if at least one point was added on this call. Points come in the grid's index
        /// enumeration order.
        /// </summary>
        public bool CollectPossibleSpawnPoints( ICollection<Point> possibleSpawnPoints ) {
            var result = false;
            var grid   = TileMap.Value.Grid;
            foreach ( var coordinate in grid.Items.EnumerateIndices() ) {
                if ( IsPossibleSpawnPoint( coordinate ) ) {
                    result = true;
                    possibleSpawnPoints.Add( coordinate );
                }
            }
            return result;
        }

        public bool IsValidTile( Point coordinate ) => TileMap.Value.Grid.IsValidIndex( coordinate );
        
        /// <summary>
        /// Stricter than IsOccupiableTile: the stairs tile and the player's tile are also excluded,
        /// because neither is necessarily recorded in the grid.
        /// </summary>
        public bool IsPossibleSpawnPoint( Point coordinate ) {
            return !IsWallTile( coordinate ) && !IsOccupiedTile( coordinate )
                && Stairs.Point.Point != coordinate && Player.Creature.Point.Point != coordinate;
        }
        
        /// <summary>
        /// A tile counts as a wall when its tile-set entry has any collision direction. Coordinates
        /// outside the grid report false rather than wall.
        /// </summary>
        public bool IsWallTile( Point coordinate ) {
            var grid = TileMap.Value.Grid;
            if ( grid.TryGetItem( coordinate, out var value ) ) {
                var tileSet = TileMap.Value.TileSet.Value;
                var tile    = tileSet.GetTile( value );
                return tile.Collision != Direction.None;
            }
            return false;
        }

        public bool IsOccupiedTile( Point coordinate ) => IsOccupiedTile( coordinate, out _ );

        /// <summary>
        /// An out-of-range coordinate reports unoccupied with a null entity, so callers never index
        /// past the grid.
        /// </summary>
        public bool IsOccupiedTile( Point coordinate, out EntityBase entity ) {
            entity = null;
            if ( Entities.IsValidIndex( coordinate ) ) {
                entity = Entities[coordinate];
                return entity != null;
            }
            return false;
        }

        /// <summary>
        /// Used by the create methods. Unlike IsPossibleSpawnPoint it ignores the stairs and player
        /// tiles.
        /// </summary>
        private bool IsOccupiableTile( Point coordinate ) => !IsWallTile( coordinate ) && !IsOccupiedTile( coordinate );
        
        /// <summary>
        /// Returns null without touching the pool when the tile is blocked. The chest's opening
        /// cost is worked out at once with the current reductions.
        /// </summary>
        public ChestComponent CreateChest( Point point, ChestDescriptor descriptor ) {
            if ( !IsOccupiableTile( point ) )
                return null;
            
            var chest = chests.Activate();
            chest.Activate( point, descriptor, ChestCostReduced, chestCostReducedPercentage );
            Entities[point] = chest.Entity;
            return chest;
        }

        /// <summary>
        /// Opened chests keep the cost they had when opened.
        /// </summary>
        private void RefreshChestCosts() {
            foreach ( var chest in chests ) {
                if ( chest.IsClosed ) // only update closed chests
                    chest.CalculateCostToOpen( ChestCostReduced, chestCostReducedPercentage );
            }
        }

        /// <summary>
        /// Returns null when the tile is blocked. Otherwise the pooled pickup is placed and
        /// registered in the grid.
        /// </summary>
        public PickupComponent CreatePickup( Point point, PickupDescriptor descriptor ) {
            if ( !IsOccupiableTile( point ) )
                return null;
            
            var pickup = pickups.Activate();
            pickup.Activate( point, descriptor );
            Entities[point] = pickup.Entity;
            return pickup;
        }
 
        public void RemovePickup( PickupComponent pickup ) {
            RemovePickupInternal( pickup );
            pickups.Recycle( pickup );
        }

        /// <summary>
        /// When the shop allows only one choice, taking one pickup removes every other active
        /// pickup with a smoke effect. With multi-choice on, nothing is removed.
        /// </summary>
        public void RemoveShopPickups( PickupComponent except ) {
            if ( !ShopMultiChoice ) {
                foreach ( var pickup in pickups ) {
                    if ( pickup != except ) {
                        RemovePickupInternal( pickup );
                        Effects.CreateEffect( pickup.Point.Point, "Smoke", Flip.None );
                        shopPickupsToRecycle.Add( pickup );
                    }
                }
                // Recycling happens in a second pass so that the pool is not changed while it is
                // being enumerated above.
                foreach ( var pickup in shopPickupsToRecycle )
                    pickups.Recycle( pickup );

                shopPickupsToRecycle.Clear();
            }
        }
        
        /// <summary>
        /// Clears the grid cell at the pickup's current point before deactivating it, so the tile
        /// becomes free again.
        /// </summary>
        private void RemovePickupInternal( PickupComponent pickup ) {
            Entities[pickup.Point.Point] = null;
            pickup.Deactivate();
        }

        public MonsterComponent CreateMonster( Point point, MonsterDescriptor descriptor ) {
            if ( !IsOccupiableTile( point ) )
                return null;

            var monster = monsters.Activate();
            monster.Activate( point, descriptor );
            Entities[point] = monster.Entity;
            return monster;
        }

        /// <summary>
        /// The cell is taken from the creature's current point, so a monster that has moved clears
        /// the tile it now stands on.
        /// </summary>
        public void RemoveMonster( MonsterComponent monster ) {
            Entities[monster.Creature.Point.Point] = null;
            monster.Deactivate();
            monsters.Recycle( monster );
        }

        /// <summary>
        /// Corpses are not placed in Entities, so they never block a tile. They are drawn in their
        /// own layer under the grid entities.
        /// </summary>
        public SpriteComponent CreateCorpse( Point point, String sprite, Flip flip ) {
            var corpse = corpses.Components.Activate();
            corpse.Source            = new SpriteSheetSource( SpriteSheet, sprite );
            corpse.Instance.Position.Value = PointComponent.PointToPosition( point );
            corpse.Instance.Flip     = flip;
            return corpse;
        }

        public void RemoveCorpse( SpriteComponent corpse ) => corpses.Components.Recycle( corpse );

        /// <summary>
        /// Uses the full spawn-point check, so hallucinations never appear on the stairs or under
        /// the player. When dissolving is on, a new hallucination starts dissolving at once.
        /// </summary>
        public void CreateHallucination( Point coordinate, IRandomNumberGenerator rng, String spriteKey = null, Flip? flip = null ) {
            if ( !IsPossibleSpawnPoint( coordinate ) ) return;
            
            var hallucination = hallucinations.Activate();
            hallucination.Activate( coordinate, rng, spriteKey, flip );
            Entities[coordinate] = hallucination.Entity;
            
            if ( DissolveHallucinations )
                hallucination.Dissolve();
        }

        /// <summary>
        /// The position is read after recycling. The component still holds its point, which is
        /// needed to clear the cell and place the smoke.
        /// </summary>
        public void RemoveHallucination( HallucinationComponent hallucination ) {
            hallucinations.Recycle( hallucination );
            var coordinate = hallucination.Point.Point;
            Entities[coordinate] = null;  
            Effects.CreateEffect( coordinate, "Smoke", Flip.None );
        }
        
        /// <summary>
        /// Places one hallucination on each of the first free points in grid order, capped by how
        /// many points exist. For example, 5 requested with 3 free tiles places 3. The remaining 2
        /// are discarded when the counter is reset.
        /// </summary>
        public void SpawnHallucinations( IRandomNumberService rng ) {
            var amount = Player.HallucinationsToCreate;
            if ( amount > 0 ) {
                CollectPossibleSpawnPoints( possibleSpawnPoints );
                
                var numHallucinations = Math.Min( amount, possibleSpawnPoints.Count );
                for ( var i = 0; i < numHallucinations; i++ )
                    CreateHallucination( possibleSpawnPoints[i], rng );
                
                possibleSpawnPoints.Clear();
            }
            
            Player.HallucinationsToCreate = 0; // either they are spawned or deleted
        }
        
        /// <summary>
        /// Does nothing on a blocked tile. The shopkeeper is a single entity rather than pooled, so
        /// calling this again moves it without clearing the old cell.
        /// </summary>
        public void ActivateShopkeeper( Point point ) {
            if ( !IsOccupiableTile( point ) )
                return;
            ShopKeeper.Activate( point );
            Entities[point] = ShopKeeper.Entity;
        }

        /// <summary>
        /// Resets the floor for the next level. Every pooled component is deactivated and recycled,
        /// corpses get an empty sprite, and every grid cell is cleared. The stairs, shopkeeper and
        /// player objects are kept, though any grid cells pointing at them are cleared too.
        /// </summary>
        public void Clear() {
            chests.RecycleAll( chest => {
                chest.Deactivate();
                return true;
            } );
            
            pickups.RecycleAll( pickup => {
                pickup.Deactivate();
                return true;
            } );
            
            monsters.RecycleAll( monster => {
                monster.Deactivate();
                return true;
            } );
            
            corpses.Components.RecycleAll( corpse => {
                corpse.Sprite = Sprite.Empty;
                return true;
            } );

            hallucinations.RecycleAll();
            
            Entities.Items.SetAllValues( null );
            Effects.Clear();
            Notifications.Clear();
        }

        /// <summary>
        /// Only entities present in the grid are updated here, after the tile map. Corpses, the
        /// player and the stairs when they are off the grid are not updated by this loop.
        /// </summary>
        public override void Update( GameTime gameTime ) {
            base.Update( gameTime );
            
            foreach ( var entity in Entities ) {
                entity?.Update( gameTime );
            }

            Effects.Update( gameTime );
            Notifications.Update( gameTime );
        }

        public const int DefaultShopChoiceCount = 3;
        
        /// <summary>
        /// Hallucinations already active are dissolved only when the flag goes from false to true.
        /// Setting true again, or setting false, leaves them as they are.
        /// </summary>
        public bool DissolveHallucinations {
            get => dissolveHallucinations;
            set {
                var oldValue = DissolveHallucinations;
                dissolveHallucinations = value;
                if ( oldValue == false ) {
                    if ( value ) {
                        foreach ( var hallucination in hallucinations.Active )
                            hallucination.Dissolve();
                    }
                }
            }
        }

        /// <summary>
        /// Starts as DungeonMode.Normal. Assignments go through NonNullable.Set.
        /// </summary>
        public DungeonMode Mode {
            get => mode;
            set => NonNullable.Set( ref mode, value, nameof( value ) );
        }
        
        private DungeonMode mode = DungeonMode.Normal;
        private bool dissolveHallucinations;

        private readonly Pool<ChestComponent       > chests;
        private readonly Pool<PickupComponent      > pickups;
        private readonly Pool<MonsterComponent     > monsters;
        private readonly PoolComposition<SpriteComponent> corpses;
        private readonly Pool<HallucinationComponent> hallucinations;
        
        private int chestCostReduced;
        private int chestCostReducedPercentage;
        
        private Asset<DungeonProfile[]> profiles;
        
        private const  String ShopKeeperKey = "ShopKeeper";

        /// <summary>
        /// Draw order sets the layering, with later calls drawn over earlier ones: tiles, stairs,
        /// corpses, grid entities, the player, monster health bars, effects, then notifications.
        /// </summary>
        protected override void DrawInstance( GameTime gameTime, Instance instance ) {
            base.DrawInstance( gameTime, instance );
            
            Stairs.Entity.Draw( gameTime ); 
            corpses.Draw( gameTime );

            foreach ( var entity in Entities ) {
                entity?.Draw( gameTime );
            }
            
            Player.Entity.Draw( gameTime );
            MonsterHealthBars.Draw( gameTime );

            Effects.Draw( gameTime );
            Notifications.Draw( gameTime );
        }
    }
}
