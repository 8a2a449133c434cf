/*
 * Base task with an empty virtual method for each game loop stage, so a subclass overrides only
 * the stages it needs, as GCProfilerTask does with BeginUpdate.
 */
using Microsoft.Xna.Framework;

namespace SolvaRel.Tasking
{
    public abstract class GameLoopTask : IGameLoopTask
    {
        public virtual void BeginLoop()
        {
        }

        public virtual void BeginUpdate( GameTime gameTime )
        {
        }

        public virtual void EndUpdate( GameTime gameTime )
        {
        }

        public virtual void BeginDraw( GameTime gameTime )
        {
        }

        public virtual void EndDraw( GameTime gameTime )
        {
        }

        public virtual void Activated()
        {
        }

        public virtual void Deactivated()
        {
        }

        public virtual void EndLoop()
        {
        }
    }
}
