/*
 * Draws and measures only the part of a sprite font text chosen by Start and Length, passing both
 * to the base class's text drawing helpers in world and screen space.
 */
using Microsoft.Xna.Framework;

using SolvaRel.Assets;
using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    public class SpriteTextSubStringComponent : SpriteTextComponent
    {
        public const string DefaultName = "SpriteTextSubString";

        private int start;

        /// <summary>
        /// Starts with empty text and Instance.Empty.
        /// </summary>
        public SpriteTextSubStringComponent(Asset<SpriteFont> spriteFont)
            : this(spriteFont, (StringProxy)"", Instance.Empty)
        { }

        public SpriteTextSubStringComponent(Asset<SpriteFont> spriteFont, StringProxy text)
            : this(spriteFont, text, Instance.Empty)
        { }

        public SpriteTextSubStringComponent(Asset<SpriteFont> spriteFont, StringProxy text, Instance instance)
            : base(spriteFont, text, instance)
        {
            Name = DefaultName;
        }

        protected internal override void DrawInstance(GameTime gameTime, Instance instance)
        {
            DrawTextInstance(Start, Length, instance);
        }

        protected internal override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
        {
            DrawTextInstanceInScreenSpace(Start, Length, instance, destination);
        }

        public override Size CalculateHintSize()
        {
            // Measures only the chosen characters with kerning as set, scales them by the
            // instance's Scale and converts to Size through ToSizeClamped.
            var size = SpriteFont.Value.CalculateTextSize(Text, Start, Length, AllowKerning);

            size *= (Vector2)Instance.Scale;

            return size.ToSizeClamped();
        }

        public int Start
        {
            get { return start; }
            set
            {
                // Start may not be negative.
                Throw.ArgumentOutOfRange.If(value < 0, "Start", value, "Start must be at least 0!");

                start = value;
            }
        }

        public int Length { get; set; }
    }
}
