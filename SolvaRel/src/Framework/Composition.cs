using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SolvaRel.Collections;
using SolvaRel.Utility;

namespace SolvaRel.Framework
{
    /// <summary>
    /// Represents a none-generic composition with no type restrictions to the components.
    /// </summary>
    public class Composition : Composition<Component>
    {
        public Composition(List<Component> components, bool clearOnDispose = true) : base(components, clearOnDispose)
        {
        }

        public Composition(bool clearOnDispose = true) : base(clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a none-generic read-write composition with generic component type restrictions.
    /// </summary>
    public class Composition<TComponent> : Composition<TComponent, List<TComponent>> where TComponent : Component
    {
        public Composition(List<TComponent> components, bool clearOnDispose = true)
            : base(components, clearOnDispose)
        {
        }

        public Composition(bool clearOnDispose = true) : base(new List<TComponent>(), clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a read-write composition with generic component type restrictions and a generic
    /// running-section collection type.
    /// </summary>
    public class Composition<TComponent, TCollection> 
        : CompositionBase<TComponent, TCollection>, ICollection<TComponent>
        where TComponent : Component
        where TCollection : ICollection<TComponent>
    {
        /// <summary>
        /// Forwards the ICollection members to Components, so edits apply directly to the running
        /// collection.
        /// </summary>
        public Composition(TCollection components, bool clearOnDispose=true) : base(components)
        {
            ClearOnDispose = clearOnDispose;
        }

        public bool ClearOnDispose { get; set; }

        public void Add(TComponent item)
        {
            Components.Add(item);
        }

        public void Clear()
        {
            Components.Clear();
        }

        public bool Contains(TComponent item)
        {
            return Components.Contains(item);
        }

        public void CopyTo(TComponent[] array, int arrayIndex)
        {
            Components.CopyTo(array, arrayIndex);
        }

        public bool Remove(TComponent item)
        {
            return Components.Remove(item);
        }

        public IEnumerator<TComponent> GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        public int Count
        {
            get { return Components.Count; }
        }

        public bool IsReadOnly
        {
            get { return Components.IsReadOnly; }
        }
        
        /// <summary>
        /// base.Dispose disposes every component first. Clearing before that would skip their
        /// disposal, so the clear must stay after it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (ClearOnDispose)
            {
                if (disposing)
                {
                    Components.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Represents a generic read-write composition with generic component type restrictions and a generic
    /// running-section collection type.
    /// </summary>
    public class CompositionBase<TComponent, TEnumerable> : GameComponent
        where TComponent : Component
        where TEnumerable : IEnumerable<TComponent>
    {
        public const string DefaultName = "Composition";

        TEnumerable components;

        public CompositionBase(TEnumerable components)
        {
            // The setter rejects null. Name is assigned here, and a derived constructor may
            // overwrite it afterwards.
            Components = components;
            Name = DefaultName;
        }

        /// <summary>
        /// Updates every component in enumeration order, regardless of any update or draw flags.
        /// Draw does the same.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (var component in Components)
            {
                component.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var component in Components)
            {
                component.Draw(gameTime);
            }
        }

        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            return TraverseChildrenHelper<TEnumerable, TComponent, T>(Components, traverseFunction, argument, depth);
        }

        /// <summary>
        /// Only disposes the components. Clearing the collection is left to derived types.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var component in components)
                {
                    component.Dispose();
                }
            }
        }

        public TEnumerable Components
        {
            get { return components; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "Components", "");
                components = value;
            }
        }
    }

    /// <summary>
    /// Represents a none-generic read-write list composition with no component type restrictions.
    /// </summary>
    public class ListComposition : ListComposition<Component>
    {
        public ListComposition(List<Component> components, bool clearOnDispose = true) : base(components, clearOnDispose)
        {
        }

        public ListComposition(bool clearOnDispose=true) : base(clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a none-generic read-write list composition with generic component type restrictions.
    /// </summary>
    public class ListComposition<TComponent> : ListComposition<TComponent, List<TComponent>> 
        where TComponent : Component
    {
        public ListComposition(List<TComponent> components, bool clearOnDispose=true) : base(components, clearOnDispose)
        {
        }

        public ListComposition(bool clearOnDispose=true) : base(new List<TComponent>(), clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a none-generic read-write list composition with no component restrictions using a quick list
    /// running-section collection type.
    /// </summary>
    public class QuickListComposition : QuickListComposition<Component>
    {
        public QuickListComposition(QuickList<Component> components, bool clearOnDispose = true) : base(components, clearOnDispose)
        {
        }

        public QuickListComposition(bool clearOnDispose=true) : base(clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a none-generic read-write list composition with generic component type restrictions using a quick list
    /// running-section collection type.
    /// </summary>
    public class QuickListComposition<TComponent> : ListComposition<TComponent, QuickList<TComponent>> 
        where TComponent : Component
    {
        public QuickListComposition(QuickList<TComponent> components, bool clearOnDispose=true) : base(components, clearOnDispose)
        {
        }

        public QuickListComposition(bool clearOnDispose=true) : base(new QuickList<TComponent>(), clearOnDispose)
        {
        }
    }

    /// <summary>
    /// Represents a read-write list composition with generic component type restrictions using a generic
    /// running-section collection type constrained to any IList collection type.
    /// </summary>
    public class ListComposition<TComponent, TList> : Composition<TComponent, TList>, IList<TComponent>
        where TComponent : Component
        where TList : IList<TComponent>
    {
        /// <summary>
        /// The final ClearOnDispose value is the clearOnDispose argument.
        /// </summary>
        public ListComposition(TList components, bool clearOnDispose=true) : base(components, true)
        {
            ClearOnDispose = clearOnDispose;
        }

        public int IndexOf(TComponent item)
        {
            return Components.IndexOf(item);
        }

        public void Insert(int index, TComponent item)
        {
            Components.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Components.RemoveAt(index);
        }

        public TComponent this[int index]
        {
            get { return Components[index]; }
            set
            {
                var components = Components;
                components[index] = value;
            }
        }
    }
}
