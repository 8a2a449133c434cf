using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Utility;

namespace SolvaRel.World
{
    /// <summary>
    /// A map of <see cref="Tile"/>'s.
    /// </summary>
    public class TileMap
    {
        /// <summary>
        /// Used when creating a new <see cref="TileMap"/> <see cref="Grid"/> value.
        /// </summary>
        public const int DefaultTileId = -1;

        /// <summary>
        /// A 2-Dimensional grid of <see cref="World.TileSet"/> indexes.
        /// </summary>
        public readonly Grid2<int> Grid = new Grid2<int>(1, 1, DefaultTileId);

        public TileMap(Asset<TileSet> tileSet)
        {
            TileSet = tileSet;
        }

        /// <summary>
        /// Calculates the size of the <see cref="TileMap"/> and moves the rectangle
        /// to position where the origin will be measured to.
        /// Only <see cref="Rectangle.Location"/> changes.
        /// </summary>
        /// <param name="position">The position to put the top-left corner at.</param>
        /// <returns></returns>
        public Rectangle CalculateBoundaries(Vector2 position)
        {
            // Read once because Size builds a new value on each call from the tile set and grid.
            var size = Size;
            return new Rectangle((int)position.X, (int)position.Y, size.Width, size.Height);
        }

        /// <summary>
        /// Gets or sets a <see cref="World.TileSet"/>.
        /// </summary>
        /// <exception cref="Exceptions.AssetIsNull">The asset cannot be null.</exception>
        /// <exception cref="Exceptions.AssetIsNotAssigned">The asset must be assigned through a container.</exception>
        public Asset<TileSet> TileSet
        {
            get { return tileSet; }
            set { Asset.NonNullable.Set(ref tileSet, value, "TileSet"); }
        }
        private Asset<TileSet> tileSet;

        /// <summary>
        /// Gets the size of the <see cref="TileMap"/>.
        /// </summary>
        public Size Size
        {
            // The pixel size is unscaled; for example, 16x16 tiles on a 10x5 grid give 160x80.
            // Instance.Scale is not applied.
            get { return new Size(TileSet.Value.Width * Grid.Width, TileSet.Value.Height * Grid.Height); }
        }
    }
}
