using System;
using System.Collections.Generic;
using System.Runtime;

namespace Connecter
{
    /// <summary>
    /// Provides comparison operations for Arrays without usage of IEnumerable. That way it can be used for high-performance scenarios.
    /// </summary>
    public sealed class ArrayEqualityComparer<T> : IEqualityComparer<T[]>
    {
        private readonly IEqualityComparer<T> mElementComparer;

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default for elements.
        /// </summary>
        public ArrayEqualityComparer()
        {
            mElementComparer = EqualityComparer<T>.Default;
        }

        public ArrayEqualityComparer(IEqualityComparer<T> comparer)
        {
            mElementComparer = comparer;
        }

        /// <summary>
        /// Compares two arrays without usage of IEnumberable, thus avoiding boxing operations.
        /// </summary>
        public bool Equals(T[] first, T[] second)
        {
            // Two nulls, or the same array, are equal.
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Arrays of different lengths are never equal, whatever their elements.
            if (first.Length != second.Length)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++)
            {
                if (!mElementComparer.Equals(first[i], second[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Combines element hashes in order, so [1,2] and [2,1] usually differ. With an empty array
        /// the result is 17, and with one element it is 17*31 + h. Overflow wraps silently in an
        /// unchecked context.
        /// </summary>
        public int GetHashCode(T[] array)
        {
            if (array == null) { return 0; }
            int hashCode = 17;

            foreach (var element in array)
            {
                hashCode = hashCode * 31 + mElementComparer.GetHashCode(element);
            }

            return hashCode;
        }
    }
}
