/*
 * Maps each key to a list of values. AddOrUpdate creates the list on first use, and
 * RemoveValueAndListIfEmtpy drops the key once its list is empty. A flag fixed at construction
 * makes adds to an existing list skip values that List.Contains already finds. The Dictionary base
 * stays exposed, so lists can also be set or removed directly.
 */
using System.Collections.Generic;

namespace Connecter
{
    /// <summary>
    /// Provides a dictionary that will convert values to lists.
    /// Not thread safe
    /// </summary>
    public class DictionaryOfList<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        /// <summary>
        /// Checked only when the key already has a list. A first bulk add for a new key copies
        /// values as given, so {1,1} stores both.
        /// </summary>
        private readonly bool mSkipDuplicateValues;

        public DictionaryOfList(bool skipDuplicateValues)
        {
            mSkipDuplicateValues = skipDuplicateValues;
        }

        public DictionaryOfList(int capacity, bool skipDuplicateValues = false)
            : base(capacity)
        {
            mSkipDuplicateValues = skipDuplicateValues;
        }

        public DictionaryOfList(IEqualityComparer<TKey> comparer, bool skipDuplicateValues)
            : base(comparer)
        {
            mSkipDuplicateValues = skipDuplicateValues;
        }

        /// <summary>
        /// Returns Added for a new key, SkippedDuplicate when the flag is set and the value is
        /// already present, and Updated otherwise.
        /// </summary>
        public AddOrUpdateEntryInListResult AddOrUpdate(TKey key, TValue value)
        {
            List<TValue> existing;
            if (!TryGetValue(key, out existing))
            {
                existing = new List<TValue>();
                Add(key, existing);
                existing.Add(value);

                return AddOrUpdateEntryInListResult.Added;
            }
            else
            {
                if (mSkipDuplicateValues && existing.Contains(value))
                {
                    return AddOrUpdateEntryInListResult.SkippedDuplicate;
                }

                existing.Add(value);
                return AddOrUpdateEntryInListResult.Updated;
            }
        }

        /// <summary>
        /// For an existing key, each value is checked against the list as it grows, so adding {2,2}
        /// with the flag stores one 2. An empty sequence for a new key leaves an empty list under
        /// that key.
        /// </summary>
        public void AddOrUpdate(TKey key, IEnumerable<TValue> values)
        {
            List<TValue> existing;
            if (!TryGetValue(key, out existing))
            {
                existing = new List<TValue>();
                Add(key, existing);
                existing.AddRange(values);
            }
            else
            {
                foreach (TValue val in values)
                {
                    if (mSkipDuplicateValues && existing.Contains(val))
                    {
                        continue;
                    }

                    existing.Add(val);
                }
            }
        }

        /// <summary>
        /// Not thread safe
        /// </summary>
        public bool RemoveValueAndListIfEmtpy(TKey key, TValue value)
        {
            List<TValue> list;
            // Returns true only when the key is removed. List.Remove drops only the first equal
            // value, and if the value is absent but the list is already empty, the key is still
            // removed.
            if (TryGetValue(key, out list))
            {
                list.Remove(value);
                if (list.Count == 0)
                {
                    Remove(key);
                    return true;
                }
            }

            return false;
        }
    }
}
