using System.Collections.Generic;

namespace SolvaRel.Collections
{
    /// <summary>
    /// A read only view of a dictionary.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }
    }

    public static class ReadOnlyDictionary
    {
        /// <summary>
        /// Wraps the dictionary in a read only view. Takes the concrete Dictionary, so it is chosen over the
        /// IDictionary extension of System.Collections.Generic.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }
    }
}
