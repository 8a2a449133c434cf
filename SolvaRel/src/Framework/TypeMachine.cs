/*
 * Wraps Machine with Type keys so that states are stored and looked up by a type argument instead
 * of a Type value; each generic method passes typeof its type argument to the base method.
 */
using System;

namespace SolvaRel.Framework
{
    public class TypeMachine<TState> : Machine<Type, TState> where TState : State
    {
        public bool AddStateValue<TKey>(TState state)
        {
            return base.AddStateValue(typeof(TKey), state);
        }

        /// <summary>
        /// The key is the type argument as inferred at the call, which is the argument's static
        /// type, not the runtime type of the state.
        /// </summary>
        public bool AddStateValue<TStateType>(TStateType state) where TStateType : TState
        {
            return base.AddStateValue(typeof (TStateType), state);
        }

        public TState GetStateValue<TKey>()
        {
            return base.GetStateValue(typeof(TKey));
        }

        public TState RemoveStateValue<TKey>()
        {
            return RemoveStateValue(typeof(TKey));
        }

        public TState ChangeToStateValue<TKey>()
        {
            return base.ChangeToStateValue(typeof(TKey));
        }

        public TState PushStateValue<TKey>()
        {
            return base.PushStateValue(typeof(TKey));
        }

        public bool IsCurrentValue<TKey>()
        {
            return IsCurrentValue(typeof(TKey));
        }
    }

    public class TypeMachine : TypeMachine<State>
    {
    }
}
