using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;
using System;

namespace SolvaRel.Framework
{
    /// <summary>
    /// Represents a component that represents functionality/data of an entity.
    /// Can be contained within a handler or another components. Similiar to children in other game engines.
    /// Every component can have one and only one base component and a collection of child components
    /// </summary>
    public class Component : IDisposable
    {
        /// <summary>
        /// Updates this component's logic, must be overridden in order to override Updateable
        /// </summary>
        /// <param name="gameTime">The game time of the game</param>
        public virtual void Update(GameTime gameTime)
        {
            // Callers must check Updateable before calling this. Any subclass that reports
            // Updateable as true must also override Update, or this throws.
            throw new InvalidOperationException("Trying to update a non-updateable component!");
        }

        /// <summary>
        /// Draws this component, must be overridden in order to override Drawable
        /// </summary>
        /// <param name="gameTime">The game time of the game</param>
        public virtual void Draw(GameTime gameTime)
        {
            // Same rule as Update: check Drawable first. A subclass reporting Drawable as true
            // must override Draw.
            throw new InvalidOperationException("Trying to draw a non-drawable component!");
        }

        /// <summary>
        /// Perform an action when child is added to this component
        /// </summary>
        /// <param name="key">The key the child was added as</param>
        protected internal virtual void OnAdded<TKey>(TKey key) { }

        /// <summary>
        /// Perform an action when child is removed from this component
        /// </summary>
        /// <param name="key">The key the child was removed as</param>
        /// <param name="entity">The entity the child was removed from</param>
        protected internal virtual void OnRemoved<TKey>(TKey key, EntityBase entity) { }

        /// <summary>
        /// Finds a component recursively first starting with this component
        /// </summary>
        /// <param name="name">Name of the component to find</param>
        public Component Find(string name)
        {
            return Traverse(FindTraverseFunction, name);
        }

        /// <summary>
        /// Uses string equality, which is ordinal and case-sensitive. A null Name matches only a
        /// null search name.
        /// </summary>
        protected static TraverseResult FindTraverseFunction<TComponent>(TComponent component, string name, int depth) where TComponent : Component
        {
            return TraverseReturnIf(component.Name == name);
        }

        /// <summary>
        /// Finds all components recursively first starting with this component
        /// </summary>
        /// <param name="name">Name of the components to find</param>
        public void Find(string name, ICollection<Component> components)
        {
            Traverse(FindTraverseFunction, new Pair<string, ICollection<Component>>(name, components));
        }

        protected static TraverseResult FindTraverseFunction<TComponent>(TComponent component, Pair<string, ICollection<TComponent>> nameCollection, int depth) where TComponent : Component
        {
            if (component.Name == nameCollection.Item1)
            {
                // Every match is added, including duplicate names. The collection is never cleared
                // first.
                nameCollection.Item2.Add(component);
            }

            // Always continuing means the whole reachable tree is visited and Traverse returns
            // null.
            return TraverseResult.Continue;
        }

        public Component Traverse(HierarchyTraverseFunction<Component, object> traverseFunction, object argument = null, int depth = 0)
        {
            return Traverse<object>(traverseFunction, argument, depth);
        }

        public virtual Component Traverse<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument = default(T), int depth = 0)
        {
            // Traversal is pre-order: the function sees this component before any child. Depth is
            // whatever the caller passed, and children receive depth + 1.
            TraverseResult result = traverseFunction(this, argument, depth);

            switch (result)
            {
            case TraverseResult.Continue:
                return TraverseChildren(traverseFunction, argument, depth + 1);

            // A null result lets TraverseChildrenHelper move on to the next sibling, so this
            // prunes only this subtree and does not end the search.
            case TraverseResult.SkipChildren:
                return null;

            case TraverseResult.Return:
                return this;

            default:
                // Only reachable when an integer outside the defined values is cast to
                // TraverseResult.
                throw new ArgumentOutOfRangeException("", result, "Invalid TraverseResult enum value!");
            }
        }

        protected virtual Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            // The base component has no children. Container subclasses override this, typically by
            // calling TraverseChildrenHelper.
            return null;
        }

        public static Component TraverseChildrenHelper<TEnumerable, TComponent, T>(TEnumerable components, HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth) where TEnumerable : IEnumerable<TComponent> where TComponent : Component
        {
            Component resultComponent = null;

            foreach (TComponent component in components)
            {
                // Depth is passed on unchanged because TraverseChildren has already received depth
                // + 1.
                resultComponent = component.Traverse(traverseFunction, argument, depth);

                // The first non-null result stops the loop, so the earliest match in enumeration
                // order wins. An empty collection yields null.
                if (resultComponent != null)
                {
                    break;
                }
            }

            return resultComponent;
        }

        /// <summary>
        /// Used in the FindTraverseFucntion to return the component being traversed if condition is met, otherwise, continue
        /// </summary>
        /// <param name="condition">Condition whether to return component</param>
        public static TraverseResult TraverseReturnIf(bool condition, TraverseResult otherwise = TraverseResult.Continue)
        {
            // Passing SkipChildren as otherwise prunes non-matching branches instead of descending
            // into them.
            if (condition)
            {
                return TraverseResult.Return;
            }

            return otherwise;
        }

        /// <summary>
        /// Nothing to release here. Overrides should still call the base method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            // For example, a component named "Player" gives the type name followed by: Name =
            // "Player".
            return base.ToString() + (Name != null ? string.Format(": Name = \"{0}\"", Name) : ": Name = null");
        }

        /// <summary>
        /// Name of the component
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Entity this component belogs to, can be null
        /// </summary>
        [XmlIgnore]
        public EntityBase Entity { get; internal set; }

        /// <summary>
        /// Whether this component is updateable. Override in derived class and protected set or get
        /// </summary>
        public virtual bool Updateable { get { return false; } }

        /// <summary>
        /// Whether this component is drawable. Override in derived class and protected set or get
        /// </summary>
        public virtual bool Drawable { get { return false; } }

        public delegate TraverseResult HierarchyTraverseFunction<in TComponent, T>(TComponent component, T argument, int depth) where TComponent : Component;

        #region IDisposable Implementation

        /// <summary>
        /// Dispose of the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Prevents a finalizer in a derived class from running again after explicit disposal.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
