using System;
using Microsoft.Xna.Framework;

namespace SolvaRel.Graphics
{
    public static class ViewportScaleModeExtensions
    {
        /// <summary>
        /// Works out the scale and the offset that map a logical picture onto a viewport: Stretch
        /// fills it, Letterbox keeps the aspect ratio and centres the picture between borders, and
        /// Pixelperfect does the same with a whole-numbered scale (at least 1) and offset.
        /// </summary>
        public static void CalculateModifiers(this ViewportScaleMode scaleMode, int logicalWidth, int logicalHeight,
            int viewportWidth, int viewportHeight, out Vector2 sizeModifier, out Vector2 positionModifier)
        {
            var scale = new Vector2((float)viewportWidth / logicalWidth, (float)viewportHeight / logicalHeight);
            if (scaleMode == ViewportScaleMode.Stretch)
            {
                sizeModifier = scale;
                positionModifier = Vector2.Zero;
                return;
            }

            float uniform = Math.Min(scale.X, scale.Y);
            if (scaleMode == ViewportScaleMode.Pixelperfect)
            {
                uniform = Math.Max(1, (float)Math.Floor(uniform));
            }
            sizeModifier = new Vector2(uniform);
            positionModifier = new Vector2(viewportWidth - logicalWidth * uniform, viewportHeight - logicalHeight * uniform) / 2;
            if (scaleMode == ViewportScaleMode.Pixelperfect)
            {
                positionModifier = new Vector2((float)Math.Floor(positionModifier.X), (float)Math.Floor(positionModifier.Y));
            }
        }
    }
}
