/*
 * Mutable holder for an ImmutableHashSet that replaces the set on every change, so a HashSet value
 * read earlier is a snapshot. TryAdd and TryRemove report whether membership actually changed.
 */
using System.Collections.Generic;

namespace System.Collections.Immutable
{
    public class ImmutableHashSetWrapper<T>
    {
        public ImmutableHashSet<T> HashSet { get; private set; }

        public static ImmutableHashSetWrapper<T> Create(ImmutableHashSet<T> hashSet)
        {
            return new ImmutableHashSetWrapper<T>(hashSet);
        }

        /// <summary>
        /// A null comparer gives Empty with default equality; otherwise the given comparer carries
        /// into every set derived from this one.
        /// </summary>
        public ImmutableHashSetWrapper(IEqualityComparer<T> comparer = null)
            :this(comparer == null ? ImmutableHashSet<T>.Empty : ImmutableHashSet.Create(comparer))
        {
        }

        public ImmutableHashSetWrapper(ImmutableHashSet<T> array)
        {
            HashSet = array;
        }

        public void Add(T item)
        {
            HashSet = HashSet.Add(item);
        }

        /// <summary>
        /// Returns false and leaves the set untouched when the item is already a member.
        /// </summary>
        public bool TryAdd(T item)
        {
            if (HashSet.Contains(item))
            {
                return false;
            }

            Add(item);
            return true;
        }

        public void Remove(T item)
        {
            HashSet = HashSet.Remove(item);
        }

        public bool TryRemove(T item)
        {
            if (HashSet.Contains(item))
            {
                Remove(item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// ImmutableHashSet.Clear keeps the set's comparer, so later adds compare the same way.
        /// </summary>
        public void Clear()
        {
            HashSet = HashSet.Clear();
        }
    }
}
