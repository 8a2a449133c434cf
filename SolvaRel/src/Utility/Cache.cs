/*
 * Memoizing lookup table: Get returns the stored value for a key, or else creates, stores and
 * returns one, through the Factory delegate when it is set and otherwise through the overridable
 * FactoryMethod.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolvaRel.Utility
{
    public class Cache<TKey, TValue>
    {
        public readonly Dictionary<TKey, TValue> CacheTable = new Dictionary<TKey, TValue>();
        [XmlIgnore]
        public Func<TKey, TValue> Factory { get; set; }

        public TValue Get(TKey key)
        {
            TValue value;
            // A miss stores the result even when it is default(TValue), so a repeated key is
            // served from the table without calling a factory again.
            if (!CacheTable.TryGetValue(key, out value))
            {
                if (Factory != null)
                    CacheTable[key] = value = Factory(key);
                else
                    FactoryMethod(key, out value);
            }

            return value;
        }

        protected virtual void FactoryMethod(TKey key, out TValue value)
        {
            CacheTable[key] = value = FactoryMethod(key);
        }

        protected virtual TValue FactoryMethod(TKey key)
        {
            return default(TValue);
        }
    }
}
