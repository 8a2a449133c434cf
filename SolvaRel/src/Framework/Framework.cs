/*
 * Provides component building blocks: a do-nothing GameComponent base, state machines that run at
 * most one registered State at a time, a holder for a plain value, and wrappers that forward to
 * another component. Machine keeps states in a dictionary and calls OnEnter and OnExit as it
 * switches the current state. Automaton adds a stack, so pushing pauses the state below and
 * popping resumes it with OnResume. Both forward Update, Draw and child traversal only to active
 * states. ComponentWrapper hands its entity and lifecycle calls to the wrapped component, and
 * OptionalComponent adds flags that switch its update and draw off.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics;

using SolvaRel.Utility;

#region NamespaceDoc
namespace SolvaRel.Framework
{
    class NamespaceDoc
    {

    }
}
#endregion


namespace SolvaRel.Framework
{
    #region [--- Component ---]
    /// <summary>
    /// Reports updateable and drawable by default but does nothing; subclasses override Update or
    /// Draw as needed.
    /// </summary>
    public class GameComponent : Component
    {
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            //No implementation required
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            //No implementation required
        }

        public override bool Updateable { get { return true; } }
        
        public override bool Drawable { get { return true; } }
    }
    #endregion

    #region [--- Machine ---]
    /// <summary>
    /// Object-keyed API so machines can be driven without knowing their key and state types;
    /// IsActive is true exactly when Current is non-null.
    /// </summary>
    [DebuggerDisplay("Current = {Key}")]
    public abstract class MachineBase : GameComponent
    {
        #region Fields
        public const string DefaultName = "Machine";
        #endregion

        #region Constructor
        public MachineBase()
        {
            Name = DefaultName;
        }
        #endregion

        #region Methods
        public abstract bool AddState(object key, State state);
        public abstract State GetState(object key);
        public abstract State RemoveState(object key);

        public abstract State ChangeToState(object key);
        public abstract State PushState(object key);
        public abstract State PopState(out object key);
        public abstract State PopState();

        public abstract bool IsCurrent(object key);

        public abstract void Deactivate();

        public abstract void Clear();
        #endregion

        #region Properties
        [XmlIgnore]
        public State Current { get; protected set; }

        public bool IsActive { get { return Current != null; } }

        public abstract Type StateType { get; }
        public abstract object Key { get; }
        public abstract Type KeyType { get; }
		#endregion
	}

    [DebuggerDisplay("Current = {Key}")]
    public class Machine<TKey, TState> : MachineBase
        where TState : State
    {
		#region Fields
		private TState currentValue;
		private readonly Dictionary<TKey, TState> states = new Dictionary<TKey, TState>();
		#endregion

		#region Constructor
		public Machine()
        {
			ClearOnDispose = true;
        }
		#endregion

		#region Methods
		/// <summary>
		/// The object overloads cast straight to TKey and TState, so a key or state of the wrong
		/// type throws InvalidCastException.
		/// </summary>
		public override bool AddState(object key, State state)
        {
            return AddStateValue((TKey)key, (TState)state);
        }
        public virtual bool AddStateValue(TKey key, TState state)
        {
            // A state already owned by a machine, or a key already in use, is refused with false
            // and no callbacks, so a state added here can't be added again until it is removed.
            if (state.Machine == null && !states.ContainsKey(key))
            {
                //Overrides can alter this behavior to 
                //avaid this given state insert
                HandleAddState(key, state);

                //Start operations
                states.Add(key, state);
				state.OnAdded(key);

				return true;
            }
            return false;
        }
        /// <summary>
        /// Runs before the state is stored, so by the time OnAdded fires the state already points
        /// back at this machine.
        /// </summary>
        protected virtual void HandleAddState(TKey key, TState state)
        {
            state.Machine = this;
        }

        public override State GetState(object key)
        {
            return GetStateValue((TKey)key);
        }
        /// <summary>
        /// Unknown keys give null rather than throwing; ChangeToStateValue and IsCurrentValue rely
        /// on that.
        /// </summary>
        public virtual TState GetStateValue(TKey key)
        {
            TState state;
            states.TryGetValue(key, out state);

			return state;
        }

        public override State RemoveState(object key)
        {
            return RemoveStateValue((TKey)key);
        }
        /// <summary>
        /// HandleRemoveState runs while the state is still registered, so a current state is exited
        /// first; afterwards the state is detached and told which machine dropped it. An unknown
        /// key returns null with no callbacks.
        /// </summary>
        public TState RemoveStateValue(TKey key)
        {
            TState state;
            if (states.TryGetValue(key, out state))
            {
                //Overrides can alter this behavior to 
                //avaid this given state removal
                HandleRemoveState(key, state);

                //Start operations
                states.Remove(key);

                state.Machine = null;
				state.OnRemoved(key, this);
            }
            
			return state;
        }
        protected virtual void HandleRemoveState(TKey key, TState state)
        {
            if (CurrentValue == state) DeactiveCurrent();
        }

        public override State ChangeToState(object key)
        {
            return ChangeToStateValue((TKey)key);
        }
        /// <summary>
        /// An unknown key still exits the old state and leaves the machine inactive: with A
        /// current, changing to a missing key calls A.OnExit and returns null.
        /// </summary>
        public virtual TState ChangeToStateValue(TKey key)
        {
            //Exit the current state when its not null,
            //ignored in MachineBase API
            if (IsActive)
            {
                var exiting = CurrentValue;
                exiting.OnExit();
            }

			CurrentValue = GetStateValue(key);
            
            //Enter to the current state when its not null,
            //ignored in MachineBase API
            if(IsActive)
            {
                var entering = CurrentValue;
                entering.OnEnter();
            }

            return CurrentValue;
        }

        public override State PushState(object key)
        {
            return PushStateValue((TKey)key);
        }
        /// <summary>
        /// A plain Machine keeps no history, so pushing is the same as changing state.
        /// </summary>
        public virtual TState PushStateValue(TKey key)
        {
            return ChangeToStateValue(key);
        }

        public override State PopState(out object key)
        {
            TKey tKey;
            TState state = PopStateValue(out tKey);
            key = tKey;

			return state;
        }
        
        public virtual TState PopStateValue(out TKey key)
        {
            key = default(TKey);
            if(IsActive)
            {
                // The key must be read before deactivating, because KeyValue finds it by searching
                // for the current state.
                key = KeyValue;
                return PopCurrentState();
            }
            return null;
        }

        public override State PopState()
        {
            return PopStateValue();
        }
        public virtual TState PopStateValue()
        {
            if (IsActive) return PopCurrentState();
            return null;
        }
        protected virtual TState PopCurrentState()
        {
            TState popped = CurrentValue;
            DeactiveCurrent();
            return popped;
        }

        public override bool IsCurrent(object key)
        {
            return IsCurrentValue((TKey)key);
        }
        public bool IsCurrentValue(TKey key)
        {
            // For an unknown key the lookup gives null, which never equals an active current
            // state, so the result is false.
            return IsActive && GetStateValue(key) == CurrentValue;
        }

        public override void Deactivate()
        {
            if (IsActive) DeactiveCurrent();
        }

        /// <summary>
        /// Callers here first make sure a state is current, since OnExit would otherwise be called
        /// on null.
        /// </summary>
        protected void DeactiveCurrent()
        {
            //Exit current
            TState exiting = CurrentValue;
            exiting.OnExit();

            //Set null
			CurrentValue = null;
        }

        public override void Clear()
        {
            // Deactivating first lets the current state exit while it is still registered, before
            // every state is detached and sent OnRemoved.
            Deactivate();
            foreach (var pair in states)
            {
                pair.Value.Machine = null;
                pair.Value.OnRemoved((TKey)pair.Key, this);
            }
            states.Clear();
        }
        #endregion

        #region Events
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            //Machine itself has no update implementations
            if (IsActive)
            {
                TState current = CurrentValue;
                // Only the current state is updated; registered but inactive states receive
                // nothing.
                current.Update(gameTime);
            }
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            //Machine itself has no draw implementations
            if (IsActive)
            {
                TState current = CurrentValue;
                current.Draw(gameTime);
            }
        }

        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            //Unlike the base traversal, traverse only the current state
            if (IsActive)
            {
                TState current = CurrentValue;
                return current.TraverseComponents(traverseFunction, argument, depth);
            }
            return null;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// ClearOnDispose, true from the constructor, detaches every state; when it is false, only
        /// the current state is exited and the states stay registered.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (ClearOnDispose) Clear();
                else Deactivate();
            }
        }
        #endregion

        #region Properties
        [XmlIgnore]
        public TState CurrentValue
        {
            get { return currentValue; }
            // Keeps the typed field and the base Current in step, so IsActive and KeyValue see
            // every change.
            protected set
            {
                currentValue = value;
                Current = value;
            }
        }

		public override Type StateType { get { return typeof(TState); } }
		public override object Key { get { return KeyValue; } }
		/// <summary>
		/// Linear search over the dictionary for the entry holding Current; an inactive machine
		/// gives default(TKey).
		/// </summary>
		public virtual TKey KeyValue
		{
			get
			{
				if (IsActive)
				{
					foreach (var pair in states)
					{
						if (pair.Value == Current) return pair.Key;
					}
				}
				return default(TKey);
			}
		}
        public override Type KeyType { get { return typeof(TKey); } }

        public bool ClearOnDispose { get; set; }
        #endregion
    }

    [DebuggerDisplay("Current = {Key} Stack = {StackSize}")]
    public class Automaton<TKey, TState> : Machine<TKey, TState>
        where TState : State
    {
        #region Fields
        public const string DefaultName = "Automaton";
        /// <summary>
        /// Entries run from bottom to top; while active, the last entry holds the current state,
        /// since every push and pop updates both together.
        /// </summary>
        private readonly List<KeyValuePair<TKey, TState>> stack = new List<KeyValuePair<TKey, TState>>();
		#endregion

		#region Constructor
		public Automaton()
        {
            Name = DefaultName;
        }
		#endregion

		#region Methods
		/// <summary>
		/// Removing the current state pops it so the state below resumes. For a state lower down,
		/// which is paused, the first stack entry with its key is dropped and it receives OnResume
		/// then OnExit, closing its earlier pause and entry.
		/// </summary>
		protected override void HandleRemoveState(TKey key, TState state)
        {
            if (CurrentValue == state) PopCurrentState();
            else
            {
                //Remove occurrences of the given state
                //in the stack
                for (int i = 0; i < stack.Count; i++)
                {
                    if (EqualityComparer<TKey>.Default.Equals(key, stack[i].Key))
                    {
                        stack.RemoveAt(i);
                        state.OnResume();
                        state.OnExit();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the top of the stack without pausing anything: with stack [A, B], changing to C
        /// calls B.OnExit, leaves [A, C] and calls C.OnEnter. An unknown key changes nothing and
        /// returns null; when inactive this is a plain push.
        /// </summary>
        public override TState ChangeToStateValue(TKey key)
        {
            if (!IsActive) return PushStateValue(key);
            
            TState target = GetStateValue(key);
            if (target != null)
            {
                //Exit current
                TState exiting = CurrentValue;
                exiting.OnExit();

                //Replace the final state with target
                PopStack();
                PushTargetState(key, target);
            }
            return target;
        }

        /// <summary>
        /// The current state gets OnPause, not OnExit, before the target goes on top. An unknown
        /// key returns null and leaves the current state running. The same key can be pushed more
        /// than once.
        /// </summary>
        public override TState PushStateValue(TKey key)
        {
            TState target = GetStateValue(key);
            if (target != null)
            {
                if(IsActive)
                {
                    TState pausing = CurrentValue;
                    pausing.OnPause();
                }

                //Add new state to stack
                PushTargetState(key, target);
            }
            return target;
        }
        private void PushTargetState(TKey key, TState target)
        {
            // Current is assigned inside the new entry, so the top entry and CurrentValue agree
            // before OnEnter runs.
            stack.Add(new KeyValuePair<TKey, TState>(key, CurrentValue = target));
            TState entering = CurrentValue;
            entering.OnEnter();
        }

        /// <summary>
        /// The base call exits the top state and clears Current; the state now on top is resumed,
        /// not re-entered. With [A, B], popping calls B.OnExit then A.OnResume and returns B;
        /// popping a single entry leaves the automaton inactive.
        /// </summary>
        protected override TState PopCurrentState()
        {
            	TState popping = base.PopCurrentState();

			PopStack();
			if (StackSize > 0) //Only resume the current state, if the stack is not empty
			{
				CurrentValue = stack[TopIndex].Value;
				{ TState resuming = CurrentValue;
					resuming.OnResume(); }
			}

			return popping;
        }

        private void PopStack()
        {
            stack.RemoveAt(TopIndex);
        }

        /// <summary>
        /// Pops one by one, so each lower state is resumed before it exits: [A, B] gives B.OnExit,
        /// A.OnResume, A.OnExit.
        /// </summary>
        public override void Deactivate()
        {
            while (IsActive) PopCurrentState();
        }
        #endregion

        #region TraverseChildren
        /// <summary>
        /// Unlike Machine, paused states are searched too, from the top down, and the first
        /// non-null result wins.
        /// </summary>
        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            Component traverseResult = null;

            //Traverse in descending, since the last value
            //on stack is for the currently active state
            for(int i = StackSize - 1; i >= 0; i--)
            {
                TState state = stack[i].Value;
                traverseResult = state.TraverseComponents(traverseFunction, argument, depth);
                
                if (traverseResult != null) break;
            }
            return traverseResult;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read from the top entry in constant time instead of the base dictionary search.
        /// </summary>
        public override TKey KeyValue { get { return IsActive ? stack[TopIndex].Key : default(TKey); } }
        /// <summary>
        /// Exposes the live list, so subclass changes must keep the top entry matching
        /// CurrentValue.
        /// </summary>
        protected List<KeyValuePair<TKey, TState>> Stack { get { return stack; } }
        private int TopIndex {  get { return stack.Count - 1; } }
        public int StackSize { get { return stack.Count; } }
        #endregion
    }

    /// <summary>
    /// Shorthand automaton keyed by strings.
    /// </summary>
    public class Automaton<TState> : Automaton<string, TState>
        where TState : State
    {
        
    }

    public class Automaton : Automaton<State>
    {
        
    }
    #endregion

    #region [--- DataComponent ---]
    public class DataComponent<T> : Component
    {
        /// <summary>
        /// Computed once per closed generic type; DataComponent&lt;int&gt; is named "Data Int32".
        /// </summary>
        public static readonly string DefaultName = "Data " + typeof(T).Name;
        
        public DataComponent() : this(default(T))
        {

        }
        public DataComponent(T data)
        {
            Data = data;
            Name = DefaultName;
        }

        /// <summary>
        /// The component owns its value: after the base disposal, Data is disposed if it implements
        /// IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                IDisposable disposable = Data as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
        }

        /// <summary>
        /// Unwraps to the stored value; converting a null component throws NullReferenceException.
        /// </summary>
        public static implicit operator T(DataComponent<T> component)
        {
            return component.Data;
        }

        public T Data { get; set; }
    }
    public static class DataComponent
    {
        /// <summary>
        /// Lets the compiler infer T from the argument.
        /// </summary>
        public static DataComponent<T> Create<T>(T data)
        {
            return new DataComponent<T>(data);
        }
    }
    #endregion

    #region [--- ComponentWrapper ---]
    public abstract class ComponentWrapper : GameComponent
    {
		#region Constructor
		protected ComponentWrapper()
        {
        }
		#endregion
	}

    public abstract class ComponentWrapper<TComponent> : ComponentWrapper
        where TComponent : Component
    {
		#region Fields
		public static readonly string DefaultName = "Wrapper " + typeof(TComponent).Name;

        private readonly TComponent component;
		#endregion

		#region Constructor
		/// <summary>
		/// Rejects a null component. Name is then set to the wrapper default, which subclass
		/// constructors may overwrite.
		/// </summary>
		public ComponentWrapper(TComponent component)
        {
            Throw.ArgumentNull.IsNull(component, "component", "");
            this.component = component;

            Name = DefaultName;
        }
		#endregion

		#region Methods
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            component.Update(gameTime);
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            component.Draw(gameTime);
        }

        /// <summary>
        /// Sealed so the wrapped component always gets the wrapper's Entity; a component that
        /// already belongs to an entity is refused before anything changes.
        /// </summary>
        protected internal sealed override void OnAdded<TKey>(TKey key)
        {
            Throw.InvalidOperation.If(component.Entity != null, "Wrapped component already added to an Entity!");
            component.Entity = this.Entity;
            component.OnAdded(key);
        }

        /// <summary>
        /// Detaches the wrapped component before forwarding removal together with the entity it
        /// left.
        /// </summary>
        protected internal sealed override void OnRemoved<TKey>(TKey key, EntityBase entity)
        {
            component.Entity = null;
            component.OnRemoved(key, entity);
        }

        /// <summary>
        /// Traversal goes straight to the wrapped component with the same depth.
        /// </summary>
        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            return Component.Traverse<T>(traverseFunction, argument, depth);
        }

        /// <summary>
        /// Disposing the wrapper disposes the wrapped component, so the wrapper owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) component.Dispose();
        }
		#endregion

		#region Properties
		public TComponent Component { get { return component; } }
		#endregion

		#region Updateable / Drawable
		/// <summary>
		/// These report the wrapped component's flags, not OptionalComponent's IsEnabled or
		/// IsVisible.
		/// </summary>
		public override bool Updateable { get { return component.Updateable; } }
        public override bool Drawable { get { return component.Drawable; } }
		#endregion
	}
    #endregion

    #region OptionalComponent
    public class OptionalComponent<TComponent> : ComponentWrapper<TComponent>
        where TComponent : Component
    {
		#region Fields
		public static readonly string DefaultName = "Optional " + typeof(TComponent).Name;

        /// <summary>
        /// Both start true, so a new wrapper updates and draws until switched off.
        /// </summary>
        private bool isEnabled = true;
        private bool isVisible = true;
		#endregion

		#region Constructor
		public OptionalComponent(TComponent component)
            : base(component)
        {
            Name = DefaultName;
        }
		#endregion

		#region Methods
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (IsEnabled) base.Update(gameTime);
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (IsVisible) base.Draw(gameTime);
        }

        /// <summary>
        /// Only a real change runs the callback; setting the same value again does nothing.
        /// </summary>
        private void ChangeFlag(ref bool flag, bool value, Action callback)
        {
            if(flag != value)
            {
                flag = value;
                if (callback != null) callback();
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { ChangeFlag(ref isEnabled, value, EnabledChanged); }
        }
        public Action EnabledChanged { get; set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set { ChangeFlag(ref isVisible, value, VisibilityChanged); }
        }
        public Action VisibilityChanged { get; set; }
		#endregion
	}

    public static class OptionalComponent
    {
        public static OptionalComponent<TComponent> Create<TComponent>(TComponent component,
            bool isEnabled = true, bool isVisible = true, Action enabledChanged = null, Action visibilityChanged = null)
            where TComponent : Component
        {
            // The initializer sets the flags before the callbacks are assigned, so the initial
            // values never invoke enabledChanged or visibilityChanged.
            return new OptionalComponent<TComponent>(component) { IsEnabled = isEnabled, IsVisible = isVisible, EnabledChanged = enabledChanged, VisibilityChanged = visibilityChanged };
        }
    }
    #endregion
}
