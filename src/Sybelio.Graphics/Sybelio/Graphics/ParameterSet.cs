using System;
using System.Collections.Generic;

namespace Sybelio.Graphics
{
    /// <summary>
    /// Named values attached to materials and texture slots. A value added with disposeWithSet
    /// is owned by the set and disposed with it.
    /// </summary>
    public class ParameterSet : IDisposable
    {
        private class Entry
        {
            public object Value;
            public bool DisposeWithSet;
        }

        private readonly Dictionary<string, Entry> mEntries = new Dictionary<string, Entry>();

        public bool Contains(string name)
        {
            return mEntries.ContainsKey(name);
        }

        /// <summary>
        /// Throws ArgumentException when the name is already present.
        /// </summary>
        public void Add(string name, object value, bool disposeWithSet = false)
        {
            mEntries.Add(name, new Entry { Value = value, DisposeWithSet = disposeWithSet });
        }

        /// <summary>
        /// A replaced value owned by the set is disposed.
        /// </summary>
        public void AddOrUpdate(string name, object value, bool disposeWithSet = false)
        {
            Remove(name);
            Add(name, value, disposeWithSet);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing name.
        /// </summary>
        public T Get<T>(string name)
        {
            return (T)mEntries[name].Value;
        }

        public T TryGet<T>(string name, T defaultValue)
        {
            Entry entry;
            if (mEntries.TryGetValue(name, out entry) && entry.Value is T)
            {
                return (T)entry.Value;
            }
            return defaultValue;
        }

        public void Remove(string name)
        {
            Entry entry;
            if (mEntries.TryGetValue(name, out entry))
            {
                mEntries.Remove(name);
                DisposeEntry(entry);
            }
        }

        /// <summary>
        /// Moves every value of the other set, with its ownership, into this one; the other set
        /// is left empty.
        /// </summary>
        public void TransferParametersFrom(ParameterSet other)
        {
            foreach (var kvp in other.mEntries)
            {
                Remove(kvp.Key);
                mEntries.Add(kvp.Key, kvp.Value);
            }
            other.mEntries.Clear();
        }

        public void Dispose()
        {
            foreach (var entry in mEntries.Values)
            {
                DisposeEntry(entry);
            }
            mEntries.Clear();
        }

        private static void DisposeEntry(Entry entry)
        {
            if (entry.DisposeWithSet)
            {
                (entry.Value as IDisposable)?.Dispose();
            }
        }
    }
}
