/*
 * Declares a hook for each GameLoopTaskType phase, with Update and Draw hooks taking GameTime,
 * plus Activated and Deactivated notifications.
 */
using Microsoft.Xna.Framework;

namespace SolvaRel.Tasking
{
    public interface IGameLoopTask
    {
        void BeginLoop();
        void BeginUpdate(GameTime gameTime);
        void EndUpdate(GameTime gameTime);
        void BeginDraw(GameTime gameTime);
        void EndDraw(GameTime gameTime);
        void Activated();
        void Deactivated();
        void EndLoop();
    }
}
