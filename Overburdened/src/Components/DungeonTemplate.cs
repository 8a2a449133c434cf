/*
 * Holds a hand-authored 16x10 layout loaded from XML: a tile map plus lists of unpadded template
 * coordinates for optional walls, start/end pairs, monsters, pickups and chests. The property
 * setters reject null. OnXmlDeserialization then checks that the tile map and every list were set,
 * catching values that the XML left out. The generator adds padding and flip to these coordinates
 * and shuffles some of the lists in place.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using SolvaRel.World;
using Microsoft.Xna.Framework;

namespace Overburdened.Components
{
    /*
     * +16
     * ================
     * . . . . . . . . .   y == 0
     * . . . . . . . . .
     * . . . . . . . . .    |
     * . . . . . . . . .    |
     * . . . . . . . . .   +10
     * . . . . . . . . .    |
     * . . . . . . . . .    |
     * . . . . . . . . .
     * . . . . . . . . .
     * . . . . . . . . .   y == 9
     * ================
     * x == 0        x == 15
     */

    public class DungeonTemplate : IXmlDeserializationCallback
    {
        /// <summary>
        /// One candidate pair of player start and stair position in template coordinates.
        /// </summary>
        public struct StartEndCoordinate
        {
            public Point Start;
            public Point End;

            public StartEndCoordinate(Point start, Point end)
            {
                this.Start = start;
                this.End = end;
            }

            /// <summary>
            /// With reverse set, the stored End becomes the start and Start becomes the end, so one
            /// pair can be used in both directions.
            /// </summary>
            public void GetCoordinates(bool reverse, out Point start, out Point end)
            {
                if(reverse)
                {
                    start = this.End;
                    end = this.Start;
                    return;
                }

                start = this.Start;
                end = this.End;
            }
        }

        /// <summary>
        /// Size of the authored area; the generator pads it to 20x12.
        /// </summary>
        public const int TileMapWidth = 16;
        public const int TileMapHeight = 10;

        private Asset<TileMap> tileMap;
        private List<Point> optionalWallCoordinates;
        private List<StartEndCoordinate> startEndCoordinates;
        private List<Point> monsterCoordinates;
        private List<Point> pickupCoordinates;
        private List<Point> chestCoordinates;

        internal DungeonTemplate() { }

        public DungeonTemplate(
            Asset<TileMap> tileMap,
            List<StartEndCoordinate> startEndCoordinates,
            List<Point> monsterCoordinates,
            List<Point> treasureCoordinates) : this()
        {
            this.TileMap = tileMap;
            this.StartEndCoordinates = startEndCoordinates;
            this.MonsterCoordinates = monsterCoordinates;
            this.PickupCoordinates = treasureCoordinates;
        }

        /// <summary>
        /// Runs after XML loading and throws if the tile map or any coordinate list is missing.
        /// </summary>
        public void OnXmlDeserialization(object sender)
        {
            Throw.ArgumentNull.If(this.tileMap.Null(), "TileMap");
            Throw.ArgumentNull.IsNull(this.OptionalWallCoordinates, "OptionalWallCoordinates");
            Throw.ArgumentNull.IsNull(this.StartEndCoordinates, "StartEndCoordinates");
            Throw.ArgumentNull.IsNull(this.MonsterCoordinates, "MonsterCoordinates");
            Throw.ArgumentNull.IsNull(this.PickupCoordinates, "TreasureCoordinates");
            Throw.ArgumentNull.IsNull(this.ChestCoordinates, "ChestCoordinates");
        }

        public AssetSource<TileMap> TileMap
        {
            get { return this.tileMap; }
            set { Asset.NonNullable.Set<TileMap>(ref this.tileMap, value, "TileMap"); }
        }

        public List<Point> OptionalWallCoordinates
        {
            get { return this.optionalWallCoordinates; }
            set { NonNullable.Set(ref this.optionalWallCoordinates, value, "OptionalWallCoordinates"); }
        }

        /// <summary>
        /// Must be non-empty because the generator indexes entry 0 and picks random entries from
        /// it.
        /// </summary>
        public List<StartEndCoordinate> StartEndCoordinates
        {
            get { return this.startEndCoordinates; }
            set
            {
                NonNullable.Set(ref this.startEndCoordinates, value, "StartEndCoordinates");
                Throw.Argument.If(value.Count == 0, "The StartEndCoordinates list can not be empty!");
            }
        }

        public List<Point> MonsterCoordinates
        {
            get { return this.monsterCoordinates; }
            set { NonNullable.Set(ref this.monsterCoordinates, value, "MonsterCoordinates"); }
        }

        public List<Point> PickupCoordinates
        {
            get { return this.pickupCoordinates; }
            set { NonNullable.Set(ref this.pickupCoordinates, value, "PickupCoordinates"); }
        }

        public List<Point> ChestCoordinates
        {
            get { return this.chestCoordinates; }
            set { NonNullable.Set(ref this.chestCoordinates, value, "ChestCoordinates"); }
        }
    }
}
