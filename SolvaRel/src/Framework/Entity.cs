/*
 * Keeps components under keys of type TKey in a dictionary, plus two ordered sublists: one is run
 * on Update and one on Draw. A component can therefore be owned without taking part in either
 * pass. Adding a component marks it as attached to this entity and, unless told otherwise, places
 * it in the sublists that its Updateable and Drawable flags allow. Configuring later moves it into
 * or out of those sublists, and removing takes it out of both and out of the dictionary before
 * notifying it. The object-keyed EntityBase members cast the key to TKey and forward to the typed
 * overloads; Entity fixes TKey to string.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Framework
{
    /// <summary>
    /// Represents a non-generic (akak string-based) entity with components.
    /// </summary>
    public class Entity : Entity<string>
    {
        /// <summary>
        /// The three values are only initial capacities; zero leaves each collection to grow on
        /// demand.
        /// </summary>
        public Entity(int capacity=0, int updateables=0, int drawables=0) : base(capacity, updateables, drawables)
        {
        }
    }

    /// <summary>
    /// Represents a base entity with components.
    /// </summary>
    public abstract class EntityBase : GameComponent
    {
        public const string DefaultName = "Entity";

        public EntityBase()
        {
            Name = DefaultName;
        }

        /// <summary>
        /// These members take object keys; Entity&lt;TKey&gt; casts them to its key type, so a key
        /// of another type fails the cast.
        /// </summary>
        public abstract bool AddComponent(object key, Component component, bool autoConfigure = true);
        public abstract void ConfigureComponent(object key);
        public abstract void ConfigureComponent(object key, bool update, bool draw);
        public abstract bool IsConfigured(object key, out bool update, out bool draw);
        public abstract bool RemoveComponent(object key);
        public abstract Component GetComponent(object key);
        public abstract bool ContainsComponent(object key);
    }

    /// <summary>
    /// Represents a generic entity with components.
    /// </summary>
    public class Entity<TKey> : EntityBase
    {
        readonly Dictionary<TKey, Component> components;
        /// <summary>
        /// Subset of owned components that Update runs, in list order; drawables plays the same
        /// role for Draw.
        /// </summary>
        readonly ListComposition updateables;
        readonly ListComposition drawables;

        public Entity(int capacity=0, int updateables=0, int drawables=0) 
        {
            components = new Dictionary<TKey, Component>(capacity);
            // The int parameters share the field names, which is why the fields need the this
            // prefix.
            this.updateables = new ListComposition(new List<Component>(updateables), clearOnDispose: true);
            this.drawables = new ListComposition(new List<Component>(drawables), clearOnDispose: true);
        }

        public int ComponentCount
        {
            get { return components.Count; }
        }

        public int UpdateablesCount
        {
            get { return updateables.Components.Count; }
        }

        public int DrawablesCount
        {
            get { return drawables.Components.Count; }
        }

        /// <summary>
        /// Only components in the update sublist are updated; an owned component outside it is
        /// skipped.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            updateables.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            drawables.Draw(gameTime);
        }

        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            // Traversal visits every owned component, including those in neither sublist.
            return TraverseChildrenHelper<Dictionary<TKey, Component>.ValueCollection, Component, T>(components.Values, traverseFunction, argument, depth);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Every owned component is disposed whether or not it is in a sublist; the
                // sublists are only emptied.
                foreach (var component in components.Values)
                {
                    component.Dispose();
                }
                components.Clear();
                updateables.Components.Clear();
                drawables.Components.Clear();
            }
        }

        public override bool AddComponent(object key, Component component, bool autoConfigure = true)
        {
            return AddComponent((TKey)key, component, autoConfigure);
        }

        public bool AddComponent(TKey key, Component component, bool autoConfigure = true)
        {
            // A component already attached to any entity, or a key already in use, is rejected
            // with false and nothing changes.
            if (component.Entity != null || components.ContainsKey(key)) 
            {
                return false;
            }
            components.Add(key, component);
            // Entity is set before configuration and before OnAdded, so both already see the
            // component as attached.
            component.Entity = this;
            if (autoConfigure)
            {
                // With autoConfigure false the component is owned but neither updated nor drawn
                // until ConfigureComponent is called.
                AutoConfigure(component);
            }
            component.OnAdded(key);
            return true;
        }

        public override void ConfigureComponent(object key)
        {
            ConfigureComponent((TKey)key);
        }

        /// <summary>
        /// An unknown key is silently ignored.
        /// </summary>
        public void ConfigureComponent(TKey key)
        {
            Component component;
            if (components.TryGetValue(key, out component))
            {
                AutoConfigure(component);
            }
        }

        public override void ConfigureComponent(object key, bool update, bool draw)
        {
            ConfigureComponent((TKey) key, update, draw);
        }

        public void ConfigureComponent(TKey key, bool update, bool draw)
        {
            Component component;
            if (components.TryGetValue(key, out component))
            {
                Configure(component, update, draw);
            }
        }

        void AutoConfigure(Component component)
        {
            Configure(component, component.Updateable, component.Drawable);
        }

        void Configure(Component component, bool update, bool draw)
        {
            // Each flag either adds the component to its sublist or removes it from it, and
            // removing an absent component does nothing. Example: Configure(c, true, false) on an
            // updateable c leaves c in updateables only.
            if (update)
            {
                // Requesting a pass the component does not support throws
                // InvalidOperationException. The update step runs before the draw check, so a
                // throw at the draw step keeps the update change.
                Throw.InvalidOperation.If(!component.Updateable, "Trying to update a non-update-able component!");
                ConfigureAs(component, updateables);
            }
            else
            {
                updateables.Components.Remove(component);
            }
            if (draw)
            {
                Throw.InvalidOperation.If(!component.Drawable, "Trying to draw a non-drawable component!");
                ConfigureAs(component, drawables);
            }
            else
            {
                drawables.Components.Remove(component);
            }
        }

        void ConfigureAs(Component component, ListComposition configuration)
        {
            // The linear Contains check keeps a component from being listed twice, which would run
            // it twice per pass.
            if (!configuration.Components.Contains(component))
            {
                configuration.Components.Add(component);
            }
        }

        public override bool IsConfigured(object key, out bool update, out bool draw)
        {
            return IsConfigured((TKey) key, out update, out draw);
        }

        public bool IsConfigured(TKey key, out bool update, out bool draw)
        {
            // Both flags start false, so they are defined even when the key is missing.
            update = draw = false;
            Component component;
            if (components.TryGetValue(key, out component))
            {
                // A flag is true only when the component supports the pass and is also in that
                // sublist.
                if (component.Updateable && updateables.Components.Contains(component))
                {
                    update = true;
                }
                if (component.Drawable && drawables.Components.Contains(component))
                {
                    draw = true;
                }
                return true;
            }
            return false;
        }

        public override bool RemoveComponent(object key)
        {
            return RemoveComponent((TKey) key);
        }

        public bool RemoveComponent(TKey key)
        {
            Component component;
            if (components.TryGetValue(key, out component))
            {
                // The component leaves both sublists and the dictionary before Entity is cleared.
                // OnRemoved runs last and receives this entity explicitly, since component.Entity
                // is already null then. The component is not disposed.
                updateables.Components.Remove(component);
                drawables.Components.Remove(component);
                components.Remove(key);
                component.Entity = null;
                component.OnRemoved(key, this);
                return true;
            }
            return false;
        }

        public override Component GetComponent(object key)
        {
            return GetComponent((TKey) key);
        }

        public Component GetComponent(TKey key)
        {
            return GetComponent<Component>(key);
        }

        public TReturn GetComponent<TReturn>(TKey key) where TReturn : Component
        {
            Component component;
            // Returns null both for a missing key and for a component that is not a TReturn, so
            // callers cannot tell the two apart.
            return components.TryGetValue(key, out component) ? component as TReturn : default(TReturn);
        }

        public override bool ContainsComponent(object key)
        {
            return ContainsComponent((TKey) key);
        }

        public bool ContainsComponent(TKey key)
        {
            return components.ContainsKey(key);
        }

        /// <summary>
        /// Only the two sublists are trimmed; the dictionary keeps its capacity.
        /// </summary>
        public void Compact()
        {
            updateables.Components.TrimExcess();
            drawables.Components.TrimExcess();
        }
    }
}
