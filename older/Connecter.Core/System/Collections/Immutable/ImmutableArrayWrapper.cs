/*
 * A mutable holder around an ImmutableArray<T>. Add and Remove build a new array and swap the
 * reference, so an Array value read earlier keeps its contents. Remove drops only the first equal
 * item and leaves the array as it was when nothing matches.
 */
using System.Collections.Immutable;

namespace System.Collections.Immutable
{
    public class ImmutableArrayWrapper<T>
    {
        public ImmutableArray<T> Array
        {
            get;
            private set;
        }

        public static ImmutableArrayWrapper<T> Create(ImmutableArray<T> array)
        { return new ImmutableArrayWrapper<T>(array); }

        public int Length { get { return Array.Length; } }

        public ImmutableArrayWrapper()
            : this(ImmutableArray<T>.Empty)
        { }

        public ImmutableArrayWrapper(ImmutableArray<T> array)
        { Array = array; }

        public void Add(T item)
        { Array = Array.Add(item); }

        public void Remove(T item)
        { Array = Array.Remove(item); }
    }
}
