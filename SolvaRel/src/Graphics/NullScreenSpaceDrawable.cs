using Microsoft.Xna.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    /// <summary>
    /// A screen-space drawable that uses no graphics device.
    /// </summary>
    public class NullScreenSpaceDrawable : IScreenSpaceDrawable
    {
        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly NullScreenSpaceDrawable Instance = new NullScreenSpaceDrawable();

        /// <summary>
        /// The constructor is private so that the shared Instance is the only object of this type.
        /// </summary>
        private NullScreenSpaceDrawable()
        {
        }

        /// <summary>
        /// Draws in screen space.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        /// <param name="destination">The destination of the draw.</param>
        public void DrawInScreenSpace(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Rectangle destination)
        {
        }

        /// <summary>
        /// Calculates the hint size.
        /// </summary>
        /// <returns>The hint size.</returns>
        public Size CalculateHintSize()
        {
            // Reports zero size so layouts reserve no space for this drawable, whose drawing does
            // nothing.
            return Size.Zero;
        }
    }
}
