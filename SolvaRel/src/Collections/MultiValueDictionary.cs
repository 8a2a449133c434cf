using System.Collections.Generic;

namespace SolvaRel.Collections
{
    /// <summary>
    /// A dictionary holding any number of values per key. A key is present while it has at least one value.
    /// </summary>
    public class MultiValueDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> dictionary = new Dictionary<TKey, List<TValue>>();

        /// <summary>
        /// Gets the values of the key.
        /// </summary>
        /// <exception cref="KeyNotFoundException">If the key has no values.</exception>
        public ICollection<TValue> this[TKey key]
        {
            get { return dictionary[key]; }
        }

        public IEnumerable<TKey> Keys
        {
            get { return dictionary.Keys; }
        }

        /// <summary>
        /// Enumerates the values of every key; a value added under several keys comes once per key.
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get
            {
                foreach (var values in dictionary.Values)
                    foreach (var value in values)
                        yield return value;
            }
        }

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!dictionary.TryGetValue(key, out values))
            {
                dictionary.Add(key, values = new List<TValue>());
            }

            values.Add(value);
        }

        /// <summary>
        /// Removes the value from the key, and the key once it has no values left.
        /// </summary>
        /// <returns>True if the value was found under the key.</returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            List<TValue> values;
            if (!dictionary.TryGetValue(item.Key, out values) || !values.Remove(item.Value)) return false;

            if (values.Count == 0) dictionary.Remove(item.Key);
            return true;
        }

        /// <summary>
        /// Adds the values of the key to the collection.
        /// </summary>
        /// <returns>True if the key has values.</returns>
        public bool TryGetValues(TKey key, ICollection<TValue> values)
        {
            List<TValue> found;
            if (!dictionary.TryGetValue(key, out found)) return false;

            foreach (var value in found)
            {
                values.Add(value);
            }
            return true;
        }

        public void Clear()
        {
            dictionary.Clear();
        }
    }
}
