using System;
using Microsoft.Xna.Framework;
using SolvaRel.Collections;
using SolvaRel.Utility;

namespace SolvaRel.Framework
{
    /// <summary>
    /// Provides a set of static methods for creating pool compositions.
    /// </summary>
    public static class PoolComposition
    {
        /// <summary>
        /// Creates a pool composition target with the default factory method for the specified component type.
        /// </summary>
        /// <typeparam name="TComponent">Type of the component to create the pool composition for, which is
        /// constrained to new() constructed component types.</typeparam>
        /// <param name="capacity">Intital capacity of the pool.</param>
        /// <param name="preinit">Whether the pool should alreay be preinitialized with created instances.</param>
        /// <param name="recycleAllOnDispose">Whether all active entries should be recycled upon dispose.
        /// Default is to release on dispose in order to avoid a memory leak.</param>
        /// <returns>The created pool composition.</returns>
        public static PoolComposition<TComponent> Create<TComponent>(int capacity = Pool.DefaultCapacity,
            bool preinit = false, bool recycleAllOnDispose = true) where TComponent : Component, new()
        {
            // The default factory calls new TComponent().
            return new PoolComposition<TComponent>(Pool.CreateWithDefaultFactory<TComponent>(capacity, preinit), recycleAllOnDispose);
        }

        /// <summary>
        /// Creates a pool composition target with the specified factory method for the specified component type.
        /// </summary>
        /// <typeparam name="TComponent">Type of the component to create the pool composition for.</typeparam>
        /// <param name="factoryMethod">Factory method to create new component instances.</param>
        /// <param name="capacity">Intital capacity of the pool.</param>
        /// <param name="preinit">Whether the pool should alreay be preinitialized with created instances.</param>
        /// <param name="recycleAllOnDispose">Whether all active entries should be recycled upon dispose.
        /// Default is to release on dispose in order to avoid a memory leak.</param>
        /// <returns>The created pool composition.</returns>
        public static PoolComposition<TComponent> Create<TComponent>(
            Func<TComponent> factoryMethod,
            int capacity = Pool.DefaultCapacity, bool preinit = false, bool recycleAllOnDispose = true)
            where TComponent : Component, new()
        {
            return new PoolComposition<TComponent>(new Pool<TComponent>(capacity, factoryMethod, preinit), recycleAllOnDispose);
        }
    }

    /// <summary>
    /// Represents a read-write composition with generic component type restrictions and a pool collection type.
    /// </summary>
    /// <typeparam name="TComponent">Type of the component hosted by the composition.</typeparam>
    public class PoolComposition<TComponent> : CompositionBase<TComponent, Pool<TComponent>>
        where TComponent : Component
    {
        public const string DefaultName = "Pool";

        /// <summary>
        /// The pool becomes Components. Because the pool enumerates only active items, Update, Draw
        /// and disposal reach active components only.
        /// </summary>
        public PoolComposition(Pool<TComponent> pool, bool releaseAllOnDispose = true) : base(pool)
        {
            ReleaseAllOnDispose = releaseAllOnDispose;
            // Overwrites the "Composition" name set by the base constructor.
            Name = DefaultName;
        }

        public bool ReleaseAllOnDispose { get; set; }
        /// <summary>
        /// When set, traversal also searches recycled items, but only after nothing was found among
        /// the active ones.
        /// </summary>
        public bool FindRecycled { get; set; }

        protected override Component TraverseChildren<T>(HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            var result = base.TraverseChildren(traverseFunction, argument, depth);
            if (result == null && FindRecycled)
            {
                result = TraverseChildrenHelper<QuickList<TComponent>.Enumerator, TComponent, T>(Components.Recycled, traverseFunction, argument, depth);
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The base call disposes the active components. The release that follows then drops
            // the references to both active and recycled items, and recycled items get no Dispose
            // call.
            base.Dispose(disposing);
            if (ReleaseAllOnDispose)
            {
                if (disposing)
                {
                    Components.ReleaseAll();
                }
            }
        }
    }
}
