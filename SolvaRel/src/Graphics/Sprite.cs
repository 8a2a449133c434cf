using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    /// <summary>
    /// A part of a texture and the point it is drawn around. Sprite sheets hold it in the plain
    /// XmlSerializer form, e.g. <c>&lt;Sprite&gt;&lt;Source&gt;&lt;X&gt;0&lt;/X&gt;…&lt;/Source&gt;&lt;/Sprite&gt;</c>.
    /// </summary>
    public class Sprite
    {
        /// <summary>
        /// No source rectangle, so the whole texture is drawn.
        /// </summary>
        public static readonly Sprite FullTexture = new Sprite();

        /// <summary>
        /// A zero-sized source rectangle, so nothing is drawn and the size is zero.
        /// </summary>
        public static readonly Sprite Empty = new Sprite { Source = Rectangle.Empty };

        /// <summary>
        /// The part of the texture to draw; null means the whole texture.
        /// </summary>
        public Rectangle? Source { get; set; }

        /// <summary>
        /// The point, relative to the source, that is drawn at the instance position.
        /// </summary>
        public Vector2 Origin { get; set; }

        /// <summary>
        /// Size of the source rectangle; a sprite without one has no size of its own and gives
        /// zero here (see <see cref="CalculateSize"/>).
        /// </summary>
        public Size SizeInPixels
        {
            get { return Source.HasValue ? new Size(Source.Value.Width, Source.Value.Height) : Size.Zero; }
        }

        /// <summary>
        /// Size drawn from the given texture: the source size, or the texture size without a
        /// source.
        /// </summary>
        public Size CalculateSize(Texture2D texture)
        {
            return Source.HasValue ? SizeInPixels : new Size(texture.Width, texture.Height);
        }
    }
}
