using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace SolvaRel.Framework
{
    /// <summary>
    /// Represents a non-generic state machine, aka a state machine pattern implementation,
    /// which supports string based multiple states. States are non-generic type State.
    /// </summary>
    public class Machine : Machine<State>
    {
        /// <summary>
        /// Uses the plain State type with string keys.
        /// </summary>
        public Machine() {}
    }

    /// <summary>
    /// Represents a non-generic state machine, aka a state machine pattern implementation,
    /// which supports string based multiple states.
    /// </summary>
    /// <typeparam name="TState">The type of the states.</typeparam>
    public class Machine<TState> : Machine<string, TState>
        where TState : State
    {
        /// <summary>
        /// Fixes the key type to string; TState must derive from State.
        /// </summary>
        public Machine() {}
    }
}
