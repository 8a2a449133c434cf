/*
 * Draws a wrapped graphic component X by Y times in a grid, moving the component's position by
 * TileSize for each cell and then putting the original position back. The static TiledComponent
 * class supplies factories with 1 by 1 defaults, including one that takes the tile size from a
 * sprite.
 */
using Microsoft.Xna.Framework;

using SolvaRel.Framework;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace SolvaRel.Graphics
{
    public class TiledComponent<TGraphicComponent> : ComponentWrapper<TGraphicComponent> where TGraphicComponent : GraphicComponent
    {
        public static readonly string DefaultName = "Tiled " + typeof(TGraphicComponent).Name;
        private int x = TiledComponent.DefaultX;
        private int y = TiledComponent.DefaultY;

        public TiledComponent(TGraphicComponent graphicComponent)
            : base(graphicComponent)
        {
            Name = DefaultName;
        }

        public override void Draw(GameTime gameTime)
        {
            // Saved so it can be restored after the loop; without that, each Draw would leave the
            // component at the last tile's offset.
            var position = Component.Instance.Position.Value;

            var enumerator = new ArrayExtension.IndexEnumerator2(0, 0, X, Y);

            foreach (var place in enumerator)
            {
                // For a place of (1, 2) and a TileSize of (16, 8), the copy is drawn at position +
                // (16, 16).
                Component.Instance.Position.Value = position + new Vector2(TileSize.X * place.X, TileSize.Y * place.Y);

                Component.Draw(gameTime);
            }

            Component.Instance.Position.Value = position;
        }

        public int X
        {
            get { return x; }
            set
            {
                // At least 1; the default of 1 in both X and Y draws a single copy.
                Throw.ArgumentOutOfRange.If(value < 1, "X", value, "X must be positive!");

                x = value;
            }
        }

        public int Y
        {
            get { return y; }
            set
            {
                Throw.ArgumentOutOfRange.If(value < 1, "Y", value, "Y must be positive!");

                y = value;
            }
        }

        public Vector2 TileSize { get; set; }
    }

    public static class TiledComponent
    {
        public const int DefaultX = 1;
        public const int DefaultY = 1;

        public static TiledComponent<TGraphicComponent> Create<TGraphicComponent>(
            TGraphicComponent graphicComponent, int x, int y, Vector2 tileSize) where TGraphicComponent : GraphicComponent
        {
            return new TiledComponent<TGraphicComponent>(graphicComponent)
            {
                X = x,
                Y = y,
                TileSize = tileSize
            };
        }

        public static TiledComponent<TGraphicComponent> Create<TGraphicComponent>(
            TGraphicComponent graphicComponent, int x = DefaultX, int y = DefaultY) where TGraphicComponent : GraphicComponent
        {
            // A zero tile size draws every copy at the same position.
            return Create(graphicComponent, x, y, Vector2.Zero);
        }

        public static TiledComponent<SpriteComponent> CreateFromSprite(SpriteComponent spriteComponent, int x = DefaultX, int y = DefaultY)
        {
            // Spacing comes from the sprite's size, computed against its texture.
            return Create(spriteComponent, x, y, spriteComponent.Sprite.CalculateSize(spriteComponent.Texture).ToVector2());
        }
    }
}
