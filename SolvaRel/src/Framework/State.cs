/*
 * Base for states held by a MachineBase: every hook is an empty virtual for subclasses to
 * override. A state records its owning machine and counts as active only while that machine's
 * Current is this very instance, so a paused state or one not on top reports inactive.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace SolvaRel.Framework
{
    public class State
    {
        protected internal virtual void Update(GameTime gameTime)
        {
        }

        protected internal virtual void Draw(GameTime gameTime)
        {
        }

        protected internal virtual void OnAdded<TKey>(TKey key)
        {
        }

        protected internal virtual void OnRemoved<TKey>(TKey key, MachineBase machine)
        {
        }

        protected internal virtual void OnEnter()
        {
        }

        protected internal virtual void OnExit()
        {
        }

        /// <summary>
        /// By default pausing is handled as exiting and resuming as entering; override both to tell
        /// them apart.
        /// </summary>
        protected internal virtual void OnPause()
        {
            OnExit();
        }

        protected internal virtual void OnResume()
        {
            OnEnter();
        }

        protected internal virtual Component TraverseComponents<T>(Component.HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            return null;
        }

        [XmlIgnore]
        public MachineBase Machine { get; internal set; }

        public bool IsActive
        {
            get
            {
                if (Machine == null)
                    return false; // Not in the machine.
                else
                    return Machine.Current == this; // It's not current if paused or not at the top.
            }
        }
    }
}
