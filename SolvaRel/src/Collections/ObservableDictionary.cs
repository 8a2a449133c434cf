using System.Collections;
using System.Collections.Generic;

namespace SolvaRel.Collections
{
    /// <summary>
    /// A dictionary whose every change goes through the On* methods, so derived types can react to it. The
    /// base On* methods make the change.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Gets the underlying dictionary, a <see cref="Dictionary{TKey, TValue}"/>.
        /// </summary>
        protected IDictionary<TKey, TValue> Dictionary
        {
            get { return dictionary; }
        }

        /// <summary>
        /// Called to add an item with a new key.
        /// </summary>
        protected virtual void OnAdd(KeyValuePair<TKey, TValue> item)
        {
            dictionary.Add(item);
        }

        /// <summary>
        /// Called to remove an existing item.
        /// </summary>
        protected virtual void OnRemove(KeyValuePair<TKey, TValue> item)
        {
            dictionary.Remove(item.Key);
        }

        /// <summary>
        /// Called to replace the value of an existing key.
        /// </summary>
        protected virtual void OnReplace(KeyValuePair<TKey, TValue> newItem, KeyValuePair<TKey, TValue> oldItem)
        {
            dictionary[newItem.Key] = newItem.Value;
        }

        /// <summary>
        /// Called to remove every item.
        /// </summary>
        protected virtual void OnReset()
        {
            dictionary.Clear();
        }

        public TValue this[TKey key]
        {
            get { return dictionary[key]; }
            set
            {
                TValue oldValue;
                if (dictionary.TryGetValue(key, out oldValue))
                {
                    OnReplace(new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue));
                }
                else OnAdd(new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        public ICollection<TKey> Keys { get { return dictionary.Keys; } }

        public ICollection<TValue> Values { get { return dictionary.Values; } }

        public int Count { get { return dictionary.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // Checked here, so a duplicate key throws before OnAdd runs.
            if (dictionary.ContainsKey(item.Key)) throw new System.ArgumentException("An item with the same key has already been added.", "key");

            OnAdd(item);
        }

        public bool Remove(TKey key)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value)) return false;

            OnRemove(new KeyValuePair<TKey, TValue>(key, value));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (!dictionary.Contains(item)) return false;

            OnRemove(item);
            return true;
        }

        public void Clear()
        {
            OnReset();
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return dictionary.Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            dictionary.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
