using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;

namespace SolvaRel.World
{
    /// <summary>
    /// A <see cref="SpriteGraphicComponent"/> that draws content
    /// using the <see cref="Assets.Asset{TileMap}"/> of the component.
    /// </summary>
    /// <remarks>The size of a tile depends on the <see cref="Instance.Scale"/>.
    /// The origin of a transform is always the top-left corner/side.</remarks>
    public class TileMapComponent : SpriteGraphicComponent
    {
        public const string DefaultName = "TileMap";

        public TileMapComponent(Asset<TileMap> tileMap) : this(tileMap, Instance.Empty) {}

        public TileMapComponent(Asset<TileMap> tileMap, Instance instance) : base(instance)
        {
            TileMap = tileMap;
            Name = DefaultName;
        }

        public override void Update(GameTime gameTime)
        {
            TileMap.Value.TileSet.Value.Update(gameTime);
        }

        /// <summary>
        /// Each tile is drawn at the instance position plus its grid index times the scaled tile
        /// size, for example (2,3) with 32x32 tiles at scale 2 lands at position + (128, 192).
        /// </summary>
        protected internal override void DrawInstance(GameTime gameTime, Instance instance)
        {
            // Tiles are moved to the top-left corner of each Tile.
            var position = (Vector2)instance.Position;
            var tileDrawPosition = new Vector2();

            var grid = TileMap.Value.Grid;

            var tileSet = TileMap.Value.TileSet.Value;
            var texture = tileSet.Texture.Value;

            var scale = instance.Scale.Value;

            var tileSize = new Vector2(
                scale.X * tileSet.Width,
                scale.Y * tileSet.Height
                );

            // Draw tile map relative to view area.
            Point drawStart, drawStop;
            // Only the cells overlapping the camera view are looped over; with no camera the whole
            // grid is drawn.
            CalculateTileMapDrawBounds(grid, position, tileSize, out drawStart, out drawStop);

            // Draw visible area of tilemap.
            for (var x = drawStart.X; x < drawStop.X; x++)
            {
                tileDrawPosition.X = position.X + x * tileSize.X;

                for (var y = drawStart.Y; y < drawStop.Y; y++)
                {
                    tileDrawPosition.Y = position.Y + y * tileSize.Y;

                    // Cells that hold TileMap.DefaultTileId (-1) or another out-of-range id
                    // resolve to Tile.Empty.
                    var tile = tileSet.GetTile(grid[x, y]);

                    // Tiles without an appearance are skipped, so GetSource is never called with
                    // an invalid index.
                    if (tile.HasAppearance)
                    {
                        SpriteBatch.Draw(
                            texture,
                            tileDrawPosition,
                            tileSet.GetSource(tile.Appearance),
                            instance.Color,
                            0,
                            Vector2.Zero,
                            scale,
                            tile.Flip,
                            instance.Depth
                            );
                    }
                }
            }
        }

        private void CalculateTileMapDrawBounds(
            Grid2<int> grid,
            Vector2 instancePosition,
            Vector2 size,
            out Point start,
            out Point stop)
        {
            if (CameraComponent != null)
            {
                var viewportBounds = CameraComponent.TransformViewport();
                // Moves the view into map-local space so that dividing by the tile size gives cell
                // indexes.
                viewportBounds.Offset((-instancePosition).ToPoint());

                // Clamped to the grid dimensions so the draw loops never index outside the grid.
                start.X = ((int)(viewportBounds.X / size.X)).Clamp(0, grid.Width);
                start.Y = ((int)(viewportBounds.Y / size.Y)).Clamp(0, grid.Height);

                var viewportStop = viewportBounds.BottomRight();
                // The +1 includes the partially visible cell at the bottom-right edge, and stop is
                // exclusive.
                stop.X = ((int)(viewportStop.X / size.X) + 1).Clamp(0, grid.Width);
                stop.Y = ((int)(viewportStop.Y / size.Y) + 1).Clamp(0, grid.Height);
            }
            else
            {
                start = Point.Zero;
                stop = new Point(grid.Width, grid.Height);
            }
        }

        public override bool Updateable { get { return true; } }

        /// <summary>
        /// Gets or sets the <see cref="TileMap"/>.
        /// </summary>
        /// <exception cref="Exceptions.AssetIsNull">The asset cannot be null.</exception>
        /// <exception cref="Exceptions.AssetIsNotAssigned">The asset must be assigned through a container.</exception>
        public Asset<TileMap> TileMap
        {
            get { return tileMap; }
            set { Asset.NonNullable.Set(ref tileMap, value, DefaultName); }
        }
        private Asset<TileMap> tileMap;

        /// <summary>
        /// May be null. If not null uses a <see cref="CameraComponent"/> for calculating
        /// a render clip area.
        /// </summary>
        public CameraComponent CameraComponent { get; set; }

        /// <summary>
        /// Gets the boundaries of the <see cref="TileMap"/>. The origin of a transform is always the top-left corner/side.
        /// </summary>
        public Rectangle Boundaries { get { return TileMap.Value.CalculateBoundaries((Vector2)Instance.Position); } }
    }
}
