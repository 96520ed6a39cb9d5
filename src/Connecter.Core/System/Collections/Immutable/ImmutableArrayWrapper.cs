/*
 * Mutable holder for an ImmutableArray. Add and Remove build a new array and replace the property,
 * so an array read earlier from Array keeps its old contents.
 */
namespace System.Collections.Immutable
{
    public class ImmutableArrayWrapper<T>
    {
        public ImmutableArray<T> Array { get; private set; }

        public static ImmutableArrayWrapper<T> Create(ImmutableArray<T> array)
        {
            return new ImmutableArrayWrapper<T>(array);
        }

        public int Length
        { 
            get { return Array.Length; }
        }

        /// <summary>
        /// Starts from Empty rather than default(ImmutableArray), whose Length and Add throw
        /// because the value is uninitialized.
        /// </summary>
        public ImmutableArrayWrapper()
            :this(ImmutableArray<T>.Empty)
        {
        }

        public ImmutableArrayWrapper(ImmutableArray<T> array)
        {
            Array = array;
        }

        public void Add(T item)
        {
            Array = Array.Add(item);
        }

        /// <summary>
        /// Removes only the first equal item; an absent item leaves the contents unchanged.
        /// </summary>
        public void Remove(T item)
        {
            Array = Array.Remove(item);
        }
    }
}
