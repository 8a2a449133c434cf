using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Utility;

namespace SolvaRel.World
{
    /// <summary>
    /// A <see cref="TileSet"/> store information about <see cref="Tile"/>s,
    /// animations for tiles, and the texture used.
    /// <para>Primarily, there are three different parts of the <see cref="TileSet"/>
    /// that must be understood to be able to use it.
    /// The <see cref="Texture"/> is the texture used for all tiles of the <see cref="TileSet"/>.
    /// </para>
    /// <para>The <see cref="Tiles"/> store all the information about
    /// each <see cref="Tile"/>.</para>
    /// <para>The <see cref="Animations"/> define animated tiles.</para>
    /// </summary>
    public class TileSet
    {
        /// <summary>
        /// <para>Gets the <see cref="Tile"/>'s that make up this <see cref="TileSet"/>.</para>
        /// <para>Use one of the Add methods to add a tile.</para>
        /// <para>Set a tiles (The @ character) Appearance member to a valid appearance index
        /// by using <see cref="Appearances"/> to make the tile visible.</para>
        /// </summary>
        public readonly List<Tile> Tiles = new List<Tile>();

        /// <summary>
        /// Gets a list representing each possible <see cref="Tile"/>'s texture position.
        /// <para>Every item is an index that must be used in the maps data
        /// to associate a tile with an appearance.</para>
        /// </summary>
        public readonly List<Point> Appearances = new List<Point>();

        /// <summary>
        /// Gets a list of <see cref="TileAnimation"/>'s for including animations in this <see cref="TileSet"/>.
        /// </summary>
        public readonly List<TileAnimation> Animations = new List<TileAnimation>();

        public TileSet(Asset<Texture2D> texture)
        {
            Texture = texture;
        }

        /// <summary>
        /// Updates the animations.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (var animation in Animations)
            {
                animation.Update(gameTime);
                AnimateTile(animation);
            }
        }

        /// <summary>
        /// Tile ids outside Tiles are ignored, so the default id NoTileId animates nothing.
        /// </summary>
        public void AnimateTile(TileAnimation animation)
        {
            int index = animation.TileId;

            if (IsValid(index))
                Tiles[index].Appearance = animation.Appearance;
        }

        public void AnimateTiles()
        {
            foreach (var animation in Animations)
                AnimateTile(animation);
        }

        /// <summary>
        /// Invalid ids return Tile.Empty instead of throwing, which lets unassigned grid cells draw
        /// nothing.
        /// </summary>
        public Tile GetTile(int tileId)
        {
            return IsValid(tileId) ? Tiles[tileId] : Tile.Empty;
        }

        /// <summary>
        /// An appearance outside Appearances throws. Negative values such as the -1 in
        /// EmptySequence must not reach this method.
        /// </summary>
        public Rectangle GetSource(short appearance)
        {
            Point drawSource = Appearances[appearance];

            return new Rectangle(drawSource.X, drawSource.Y, width, height);
        }

        private bool IsValid(int tileId)
        {
            return tileId >= 0 && tileId < Tiles.Count;
        }

        /// <summary>
        /// Gets or sets the texture used to draw the tile set.
        /// </summary>
        public Asset<Texture2D> Texture
        {
            get { return texture; }
            set
            {
                Throw.ArgumentNull.If(Asset.Null(value), "Texture");
                texture = value;
            }
        }
        private Asset<Texture2D> texture;

        /// <summary>
        /// Gets or sets the width of a tile by definition.
        /// <para>No restrictions,
        /// but it is recommended to restrict this to a power of two, i.e.: 2, 4, 8, 16, 32, 64, 128, etc.</para>
        /// </summary>
        public int Width
        {
            get { return width; }
            set
            {
                // Zero is allowed, which collapses tiles to nothing when drawn.
                Throw.ArgumentOutOfRange.If(value < 0, "value", value, "Width must be positive or zero!");
                width = value;
            }
        }
        private int width;

        /// <summary>
        /// Gets or sets the height of a tile by definition.
        /// <para>No restrictions,
        /// but it is recommended to restrict this to a power of two, i.e.: 2, 4, 8, 16, 32, 64, 128, etc.</para>
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                Throw.ArgumentOutOfRange.If(value < 0, "value", value, "Height must be positive or zero!");
                height = value;
            }
        }
        private int height;

        /// <summary>
        /// Convenience property for setting <see cref="Width"/> and <see cref="Height"/> with a <see cref="Size"/>.
        /// </summary>
        /// <exception cref="Exceptions.ArgumentOutOfRange">Items in the set can not be less than zero.</exception>
        public Size TileSize
        {
            get { return new Size(Width, Height); }
            set
            {
                // Width is assigned before Height; if Height throws, the new Width remains set.
                Width = value.Width;
                Height = value.Height;
            }
        }
    }
}
