/*
 * Holds an ImmutableHashSet<T> that is replaced on every change, so a HashSet reference taken
 * earlier keeps its old contents. TryAdd and TryRemove report whether the set changed by checking
 * Contains before delegating to Add or Remove.
 */
using System.Collections.Generic;

namespace System.Collections.Immutable
{
    public class ImmutableHashSetWrapper<T>
    {
        public ImmutableHashSet<T> HashSet
        {
            get;
            private set;
        }

        public static ImmutableHashSetWrapper<T> Create(ImmutableHashSet<T> hashSet)
        { return new ImmutableHashSetWrapper<T>(hashSet); }

        public ImmutableHashSetWrapper(IEqualityComparer<T> comparer = null)
        : this(comparer == null ? ImmutableHashSet<T>.Empty : ImmutableHashSet.Create<T>(comparer))
        {

        }

        public ImmutableHashSetWrapper(ImmutableHashSet<T> array)
        { HashSet = array; }

        public void Add(T item)
        { HashSet = HashSet.Add(item); }

        public bool TryAdd(T item)
        { 
            if (HashSet.Contains(item)) { return false; }
            Add(item);
            return true;
        }

        public void Remove(T item)
        { HashSet = HashSet.Remove(item); }

        public bool TryRemove(T item)
        { 
            if (HashSet.Contains(item))
            {
                Remove(item);
                return true; 
            }
            return false;
        }

        public void Clear()
        { HashSet = ImmutableHashSet<T>.Empty; }
    }
}
