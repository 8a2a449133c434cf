/*
 * Converts between direction flags and unit grid offsets, mirrors directions, and classifies them
 * as four-way, eight-way or non-cardinal. The static constructor builds fixed direction lists and
 * two private tables that line up index by index with DistinctFourWay, then derives the coordinate
 * lists from them. ToCoordinate and Mirror read those tables flag by flag. The FromCoordinate
 * methods search the derived lists and map the found index back to a direction.
 */
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Physics
{
    public static class DirectionExtension
    {
        /// <summary>
        /// This is the loop bound over DistinctFourWay, coordinates and mirrors, so it must equal
        /// their length.
        /// </summary>
        public const int DistinctCount = 4;

        public static readonly ReadOnlyCollection<Direction> DistinctFourWay;
        public static readonly ReadOnlyCollection<Direction> DistinctEightWay;
        public static readonly ReadOnlyCollection<Direction> DistinctNonCardinal;

        static DirectionExtension()
        {
            DistinctFourWay = System.Array.AsReadOnly(new []
            {
                Direction.Left,
                Direction.Up,
                Direction.Right,
                Direction.Down
            });

            DistinctEightWay = System.Array.AsReadOnly(new []
            {
                Direction.Left,
                Direction.LeftUp,
                Direction.Up,
                Direction.UpRight,
                Direction.Right,
                Direction.RightDown,
                Direction.Down,
                Direction.DownLeft
            });

            DistinctNonCardinal = System.Array.AsReadOnly(new[]
            {
                Direction.LeftUp,
                Direction.UpRight,
                Direction.RightDown,
                Direction.DownLeft
            });

            // Entry i is the offset for DistinctFourWay[i], so Up is (0, -1) and y grows downward.
            coordinates = new []
            {
                new Point(-1, 0),
                new Point(0, -1),
                new Point(1, 0),
                new Point(0, 1)
            };

            // Entry i is the opposite of DistinctFourWay[i], so Left maps to Right and Up to Down.
            mirrors = new []
            {
                Direction.Right,
                Direction.Down,
                Direction.Left,
                Direction.Up
            };

            // These calls must come after DistinctFourWay and coordinates are assigned, because
            // ToCoordinate reads both and would hit null otherwise.
            CoordinatesFourWay = InitializeCoordinateArray(DistinctFourWay);
            CoordinatesEightWay = InitializeCoordinateArray(DistinctEightWay);
            CoordinatesNonCardinal = InitializeCoordinateArray(DistinctNonCardinal);
        }

        private static readonly Point[] coordinates;
        private static readonly Direction[] mirrors;

        public static readonly ReadOnlyCollection<Point> CoordinatesFourWay;
        public static readonly ReadOnlyCollection<Point> CoordinatesEightWay;
        public static readonly ReadOnlyCollection<Point> CoordinatesNonCardinal;

        private static ReadOnlyCollection<Point> InitializeCoordinateArray(ReadOnlyCollection<Direction> directions)
        {
            var array = new Point[directions.Count];
            for (var i = 0; i < directions.Count; i++)
            {
                array[i] = directions[i].ToCoordinate();
            }

            return System.Array.AsReadOnly(array);
        }

        /// <summary>
        /// Adds the offset of every four-way flag that is set. With Left and Up set the result is
        /// (-1, 0) + (0, -1) = (-1, -1). With Left and Right set the offsets cancel to (0, 0), and
        /// None gives (0, 0).
        /// </summary>
        public static Point ToCoordinate(this Direction direction)
        {
            var coordinate = new Point();

            for (var i = 0; i < DistinctCount; i++)
            {
                if ((direction & DistinctFourWay[i]) != 0)
                {
                    coordinate = coordinate.Add(coordinates[i]);
                }
            }

            return coordinate;
        }

        /// <summary>
        /// CoordinatesFourWay is built from DistinctFourWay in the same order, so the index found
        /// there also picks the direction. (0, 0), diagonals and longer offsets are not in the list
        /// and give null.
        /// </summary>
        public static Direction? FromFourWayCoordinate(this Point fourWayCoordinate)
        {
            var index = CoordinatesFourWay.IndexOf(fourWayCoordinate);

            if (index <= -1)
            {
                // Not found.
                return null;
            }

            return DistinctFourWay[index];
        }

        /// <summary>
        /// Same lookup over the eight-way lists, so (1, -1) gives UpRight when that value's flags
        /// produce that offset.
        /// </summary>
        public static Direction? FromEightWayCoordinate(this Point eightWayCoordinate)
        {
            var index = CoordinatesEightWay.IndexOf(eightWayCoordinate);

            if (index <= -1)
            {
                // Not found.
                return null;
            }

            return DistinctEightWay[index];
        }

        /// <summary>
        /// Each four-way flag that is set is replaced by its opposite and the results are ORed
        /// together. Left with Up gives Right with Down, while Left with Right gives the same pair
        /// back.
        /// </summary>
        public static Direction Mirror(this Direction direction)
        {
            var mirrorDirection = Direction.None;

            for (var i = 0; i < DistinctCount; i++)
            {
                if ((direction & DistinctFourWay[i]) != 0)
                {
                    mirrorDirection = (Direction)((byte)mirrorDirection | (byte)mirrors[i]);
                }
            }

            return mirrorDirection;
        }

        /// <summary>
        /// Only an exact single value matches, and any combination returns false.
        /// </summary>
        public static bool IsDistinctFourWay(this Direction direction)
        {
            switch (direction)
            {
                case Direction.Left:
                case Direction.Up:
                case Direction.Right:
                case Direction.Down:
                    return true;
            }

            return false;
        }

        public static bool IsDistinctEightWay(this Direction direction)
        {
            return direction.IsDistinctFourWay() || direction.IsDistinctNonCardinal();
        }

        /// <summary>
        /// True when some but not all of the Horizontal flags are set, and the same holds for the
        /// Vertical flags.
        /// </summary>
        public static bool IsDistinctNonCardinal(this Direction direction)
        {
            return NotAllButAtLeastOneDirectionFlagSet(direction, Direction.Horizontal) &&
                   NotAllButAtLeastOneDirectionFlagSet(direction, Direction.Vertical);
        }

        /// <summary>
        /// Masks the direction to the given group and rejects both an empty result and the full
        /// group.
        /// </summary>
        private static bool NotAllButAtLeastOneDirectionFlagSet(Direction direction, Direction flagsOf)
        {
            var checkFlags = direction & flagsOf;
            return checkFlags != flagsOf && checkFlags != Direction.None;
        }
    }
}
