using System;
using System.Collections.Generic;

namespace SolvaRel.Utility
{
    /// <summary>
    /// A value pair, comparable by its items, so it can serve as a dictionary key.
    /// </summary>
    [Serializable]
    public struct Pair<T1, T2> : IEquatable<Pair<T1, T2>>
    {
        public readonly T1 Item1;
        public readonly T2 Item2;

        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public bool Equals(Pair<T1, T2> other)
        {
            return EqualityComparer<T1>.Default.Equals(Item1, other.Item1) &&
                EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        }

        public override bool Equals(object obj)
        {
            return obj is Pair<T1, T2> && Equals((Pair<T1, T2>)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Item1, Item2);
        }
    }
}
