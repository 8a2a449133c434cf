/*
 * Declares drawing into a destination screen rectangle and computing a hint Size for that drawing.
 */
using Microsoft.Xna.Framework;

using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    public interface IScreenSpaceDrawable
    {
        void DrawInScreenSpace(GameTime gameTime, Rectangle destination);
        Size CalculateHintSize();
    }
}
