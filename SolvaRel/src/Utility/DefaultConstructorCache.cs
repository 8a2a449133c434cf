/*
 * Cache factory that ignores the key: value types get default(TValue), and reference types get a
 * new instance from their parameterless constructor.
 */
using System;

namespace SolvaRel.Utility
{
    public class DefaultConstructorCache<TKey, TValue> : Cache<TKey, TValue> where TValue : new()
    {
        protected override TValue FactoryMethod(TKey key)
        {
            if (typeof(TValue).IsValueType)
                return default(TValue);
            return Activator.CreateInstance<TValue>();
        }
    }
}
