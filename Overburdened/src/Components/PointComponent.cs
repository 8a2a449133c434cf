/*
 * Holds a monster's or player's tile coordinate together with its pixel Position. Setting Point
 * also moves Position to the centre of that tile in dungeon space.
 */
namespace Overburdened.Components
{
    using SolvaRel.Framework;
    using SolvaRel.Utility;

    using Microsoft.Xna.Framework;

    public class PointComponent : Component
    {
        public const string DefaultName = "Point";

        public const string EntityKey = DefaultName;

        private Point point;

        public PointComponent() : base()
        {
            this.Name = DefaultName;
            this.Position = new Wrapper<Vector2>();
        }

        public Wrapper<Vector2> Position
        { get; private set; }

        public static Vector2 PointToPosition(Point point)
        {
            return PointToTileCorner(point) + DungeonComponent.TileDimensionsHalf;
        }

        /// <summary>
        /// Multiplies the point by the tile size and adds the dungeon's instance offset. For
        /// example, if tiles were 16x16 with no offset, (2,3) would map to the corner (32,48), and
        /// PointToPosition would give the centre (40,56).
        /// </summary>
        public static Vector2 PointToTileCorner(Point point)
        {
            return new Vector2(
                point.X * DungeonComponent.TileDimensions.X,
                point.Y * DungeonComponent.TileDimensions.Y) + DungeonComponent.InstancePosition;
        }

        public Point Point
        {
            get
            {
                return this.point;
            }

            set
            {
                // The field is assigned inside the call, so Position is computed from the new
                // point.
                this.Position.Value = PointToPosition(this.point = value);
            }
        }
    }
}
