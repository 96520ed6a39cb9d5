/*
 * Maps each key to a list of values and creates the list on first use. The skipDuplicateValues
 * flag, fixed at construction, decides whether an added value already in a key's list is dropped.
 * Both AddOrUpdate overloads create a missing list and add to an existing one.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public class DictionaryOfList<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        private readonly bool mSkipDuplicateValues;

        public DictionaryOfList(bool skipDuplicateValues)
        {
            mSkipDuplicateValues = skipDuplicateValues;
        }

        public DictionaryOfList(IEqualityComparer<TKey> comparer, bool skipDuplicateValues)
            :base(comparer)
        {
            mSkipDuplicateValues = skipDuplicateValues;
        }

        public void AddOrUpdate(TKey key, TValue value)
        {
            List<TValue> values = null;
            if (!TryGetValue(key, out values))
            {
                values = new List<TValue>();
                Add(key, values);
                values.Add(value);
            }
            else
            {
                // The duplicate test is List.Contains, which uses the value type's default
                // equality and scans the whole list, so each add costs time in proportion to the
                // list's length.
                if (mSkipDuplicateValues)
                {
                    if (values.Contains(value))
                    {
                        return;
                    }
                }

                values.Add(value);
            }
        }

        public void AddOrUpdate(TKey key, IEnumerable<TValue> values)
        {
            List<TValue> outputValues = null;
            if (!TryGetValue(key, out outputValues))
            {
                outputValues = new List<TValue>();
                Add(key, outputValues);
                outputValues.AddRange(values);
            }
            else
            {
                foreach (TValue val in values)
                {
                    // Each candidate is checked against the list as it grows, so duplicates inside
                    // the incoming sequence are also dropped. For example, an existing [a] plus
                    // [a, b, b] gives [a, b].
                    if (!mSkipDuplicateValues || !outputValues.Contains(val))
                    {
                        outputValues.Add(val);
                    }
                }
            }
        }
    }
}
