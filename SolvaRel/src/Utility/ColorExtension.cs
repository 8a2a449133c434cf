using Microsoft.Xna.Framework;

namespace SolvaRel.Utility
{
    /// <summary>
    /// Provides color extensions.
    /// </summary>
    public static class ColorExtension
    {
        /// <summary>
        /// Scales the color by alpha, as colors are premultiplied; 1 keeps the color, 0 makes it fully transparent.
        /// </summary>
        public static Color MakeTransparent(this Color color, float alpha)
        {
            return color * alpha;
        }
    }
}
