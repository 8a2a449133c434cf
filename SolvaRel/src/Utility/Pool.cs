/*
 * Reuses objects by keeping them in one of two lists, active and recycled. Activate moves the most
 * recently recycled item to active, or creates one with the factory when none is recycled. Recycle
 * moves an item back, and Release drops it from the pool without disposing it. Enumerating a pool
 * yields only the active items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel.Collections;

namespace SolvaRel.Utility
{
    public static class Pool
    {
        /// <summary>
        /// Used as the default capacity for both of a pool's lists.
        /// </summary>
        public const int DefaultCapacity = 8;

        [XmlType("PoolStateId")]
        public enum State
        {
            Active = 0, Recycled = 1, NotPooled = 2
        }
        /// <summary>
        /// The factory calls T's parameterless constructor for each new instance.
        /// </summary>
        public static Pool<T> CreateWithDefaultFactory<T>(int capacity=DefaultCapacity, bool preinit=false) where T : class, new()
        {
            return new Pool<T>(capacity, () => new T(), preinit);
        }
    }

    public sealed class Pool<T> : IEnumerable<T> where T : class
    {
        readonly QuickList<T> active;
        readonly QuickList<T> recycled;

        public Pool(int capacity = Pool.DefaultCapacity, Func<T> factoryMethod = null, bool preinit = false)
        {
            // A negative capacity throws; zero is allowed, and preinit then creates nothing.
            Throw.ArgumentOutOfRange.If(capacity < 0, "capacity", capacity, "Capacity must be positive or 0!");
            
            FactoryMethod = factoryMethod;
            active = new QuickList<T>(capacity);
            recycled = new QuickList<T>(capacity);

            // Preinitialised items go to recycled, not active. Example: capacity 8 with preinit
            // gives RecycledCount 8 and ActiveCount 0.
            if (preinit && factoryMethod != null)
            {
                for (var i = 0; i < capacity; i++)
                {
                    recycled.Add(factoryMethod());
                }
            }
        }

        /// <summary>
        /// The delegate is left out of XML serialisation.
        /// </summary>
        [XmlIgnore]
        public Func<T> FactoryMethod { get; set; }

        public int ActiveCount {
            get { return active.Count; }
        }

        public QuickList<T>.Enumerator Active {
            get { return active.GetEnumerator(); }
        }

        public int RecycledCount {
            get { return recycled.Count; }
        }

        public QuickList<T>.Enumerator Recycled {
            get { return recycled.GetEnumerator(); }
        }

        /// <summary>
        /// All three enumerators walk the active list only.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return Active;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Active;
        }

        public QuickList<T>.Enumerator GetEnumerator()
        {
            return Active;
        }

        public Pool.State GetStateOf(T item)
        {
            // Active is checked first; each check is a linear Contains.
            return IsActive(item) ? Pool.State.Active :
                IsRecycled(item) ? Pool.State.Recycled :
                Pool.State.NotPooled;
        }

        public bool IsActive(T item)
        {
            return active.Contains(item);
        }

        public bool IsRecycled(T item)
        {
            return recycled.Contains(item);
        }

        public T Activate()
        {
            var result = default(T);

            if (!recycled.IsEmpty)
            {
                // Recycled items come out last-in, first-out. Example: with recycled holding a
                // then b, b is returned.
                result = recycled.Last;
                recycled.RemoveLast();
                active.Add(result);
            }
            else if (FactoryMethod != null)
            {
                result = FactoryMethod();
                active.Add(result);
            }
            // Returns null when nothing is recycled and there is no factory.
            return result;
        }

        public void ActivateAll()
        {
            foreach (var item in recycled)
            {
                active.Add(item);
            }
            recycled.Clear();
        }

        public void PoolItem(T item)
        {
            // Adopts an outside item as active; an item already in either list throws.
            Throw.InvalidOperation.If(GetStateOf(item) != Pool.State.NotPooled, "Item is already pooled!");

            active.Add(item);
        }

        public void Recycle(T item)
        {
            // Only active items can be recycled, so recycling the same item twice throws.
            Throw.InvalidOperation.If(!active.Remove(item), "Not an active item in pool!");

            recycled.Add(item);
        }

        public void RecycleAll()
        {
            foreach (var item in active)
            {
                recycled.Add(item);
            }
            active.Clear();
        }

        public int RecycleAll(Predicate<T> match)
        {
            // Delegates to QuickList.RemoveAll with recycled as the destination and returns its
            // result.
            return active.RemoveAll(match, recycled);
        }

        public void Release(T item)
        {
            // The recycled list is searched only if the item was not active; an item in neither
            // list throws.
            Throw.InvalidOperation.If(!active.Remove(item) && !recycled.Remove(item), "Item is not in the pool!");
        }

        public void ReleaseAll()
        {
            ReleaseActive();
            ReleaseRecycled();
        }

        public void ReleaseActive()
        {
            active.Clear();
        }

        public void ReleaseRecycled()
        {
            recycled.Clear();
        }
    }
}
