/*
 * Maps each key to a HashSet of values, created on first use, so a key never holds the same value
 * twice. The key comparer is chosen at construction, and the value sets use TValue's default
 * equality.
 */
using System.Collections.Generic;

namespace Connecter
{
    public class DictionaryOfHashSet<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
    {
        public DictionaryOfHashSet()
        {
        }

        /// <summary>
        /// A null comparer takes the key type's default equality.
        /// </summary>
        public DictionaryOfHashSet(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        /// <summary>
        /// Returns the result of HashSet.Add. For example, adding "x" twice under one key returns
        /// true and then false, and the set still holds one "x".
        /// </summary>
        public bool AddOrUpdate(TKey key, TValue value)
        {
            HashSet<TValue> values = null;
            if (!TryGetValue(key, out values))
            {
                // The set is created and stored in the dictionary before the value is added, so
                // the key exists from this point on.
                values = new HashSet<TValue>();
                Add(key, values);
            }

            return values.Add(value);
        }

        public void AddOrUpdate(TKey key, IEnumerable<TValue> values)
        {
            HashSet<TValue> outputValues = null;
            if (!TryGetValue(key, out outputValues))
            {
                outputValues = new HashSet<TValue>();
                Add(key, outputValues);
            }

            outputValues.AddRange(values);
        }
    }

}
