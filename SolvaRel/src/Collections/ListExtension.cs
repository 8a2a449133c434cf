/*
 * Compares two lists element by element in order, treating the same reference (including two
 * nulls) as equal and exactly one null as unequal; the one-argument overload uses the element
 * type's default equality comparer.
 */
using System.Collections.Generic;

namespace SolvaRel.Collections
{
    public static class ListExtension
    {
        public static bool SequenceEquals<T>( List<T> a, List<T> b )
        {
            return SequenceEquals( a, b, EqualityComparer<T>.Default );
        }

        public static bool SequenceEquals<T>( List<T> a, List<T> b, IEqualityComparer<T> equalityComparer )
        {
            if(ReferenceEquals( a, b ))
            {
                return true;
            }

            if(a == null || b == null)
            {
                return false;
            }

            // A count mismatch returns early, so the loop below never indexes past the end of the
            // shorter list.
            if(a.Count != b.Count)
            {
                return false;
            }

            for(int i = 0; i < a.Count; i++)
            {
                if(!equalityComparer.Equals( a[i], b[i] ))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
