/*
 * Compares arrays by their elements rather than by reference, so arrays can act as keys in
 * dictionaries or sets. Equals and GetHashCode use the same element comparer, so arrays that
 * compare equal also get equal hashes.
 */
using System.Collections.Generic;

namespace Connecter
{
    public sealed class ArrayEqualityComparer<T> : IEqualityComparer<T[]>
    {
        private readonly IEqualityComparer<T> mElementComparer;

        public ArrayEqualityComparer()
        {
            mElementComparer = EqualityComparer<T>.Default;
        }

        public ArrayEqualityComparer(IEqualityComparer<T> comparer)
        {
            mElementComparer = comparer;
        }

        public bool Equals(T[] first, T[] second)
        {
            // The same reference counts as equal, and that includes two nulls.
            if (first == second)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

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

        public int GetHashCode(T[] array)
        {
            if (array == null)
            {
                return 0;
            }

            // The hash starts at 17, then each element applies hash*31 + element hash, so order
            // matters. With default int hashes, {1,2} gives 17*31+1=528, then 528*31+2=16370,
            // while {2,1} gives 529, then 16400.
            int hash = 17;
            foreach (var element in array)
            {
                hash = hash * 31 + mElementComparer.GetHashCode(element);
            }

            return hash;
        }
    }

}
