using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    /// <summary>
    /// A part of a texture cut into nine by four margins: the corners keep their size, the edges
    /// stretch along one axis and the centre along both. Sprite sheets hold it in the plain
    /// XmlSerializer form, e.g. <c>&lt;SpriteNinePatch&gt;&lt;Source&gt;…&lt;/Source&gt;&lt;Left&gt;4&lt;/Left&gt;…&lt;/SpriteNinePatch&gt;</c>.
    /// Rotation and flip of the instance are not applied to the nine parts.
    /// </summary>
    public class SpriteNinePatch
    {
        /// <summary>
        /// The whole texture with no margins, so it simply stretches.
        /// </summary>
        public static readonly SpriteNinePatch FullTexture = new SpriteNinePatch();

        /// <summary>
        /// The part of the texture to draw; null means the whole texture.
        /// </summary>
        public Rectangle? Source { get; set; }

        /// <summary>
        /// Width of the left column in pixels.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Height of the top row in pixels.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Width of the right column in pixels.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Height of the bottom row in pixels.
        /// </summary>
        public int Bottom { get; set; }

        public Size CalculateSize(Texture2D texture)
        {
            return Source.HasValue ? new Size(Source.Value.Width, Source.Value.Height) : new Size(texture.Width, texture.Height);
        }

        /// <summary>
        /// Draws in world space at the instance position, with its natural size scaled by the
        /// instance.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture, Instance instance)
        {
            Vector2 position = instance.Position;
            Vector2 size = CalculateSize(texture).ToVector2() * (Vector2)instance.Scale;
            Draw(spriteBatch, texture, instance, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y));
        }

        /// <summary>
        /// Draws the nine parts stretched over the destination.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture, Instance instance, Rectangle destination)
        {
            var source = Source ?? texture.Bounds;

            Span<int> sourceX = stackalloc int[4];
            Span<int> sourceY = stackalloc int[4];
            Span<int> destinationX = stackalloc int[4];
            Span<int> destinationY = stackalloc int[4];
            Cut(source.X, source.Width, Left, Right, sourceX);
            Cut(source.Y, source.Height, Top, Bottom, sourceY);
            Cut(destination.X, destination.Width, Left, Right, destinationX);
            Cut(destination.Y, destination.Height, Top, Bottom, destinationY);

            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    spriteBatch.Draw(texture,
                        new Rectangle(destinationX[column], destinationY[row], destinationX[column + 1] - destinationX[column], destinationY[row + 1] - destinationY[row]),
                        new Rectangle(sourceX[column], sourceY[row], sourceX[column + 1] - sourceX[column], sourceY[row + 1] - sourceY[row]),
                        instance.Color, 0f, Vector2.Zero, SpriteEffects.None, instance.Depth);
                }
            }
        }

        /// <summary>
        /// The four edges of the three bands along one axis, e.g. start 10, length 30 and margins
        /// 4 and 6 give 10, 14, 34, 40. Margins longer than the length are cut to fit it.
        /// </summary>
        private static void Cut(int start, int length, int first, int last, Span<int> edges)
        {
            first = Math.Min(first, length);
            last = Math.Min(last, length - first);

            edges[0] = start;
            edges[1] = start + first;
            edges[2] = start + length - last;
            edges[3] = start + length;
        }
    }
}
