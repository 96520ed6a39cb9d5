/*
 * Adds ordering to value objects: both CompareTo overloads route to the subclass's CompareToCore,
 * and a null or non-T argument returns -1, placing this instance first.
 */
using System;
using sybelio;

namespace Connecter
{
    public abstract class ComparableValueObject<T> : ValueObject<T>, IComparable, IComparable<T>
        where T : ComparableValueObject<T>
    {
        #region Comparable

        public int CompareTo(object obj)
        {
            return CompareTo(obj as T);
        }

        public int CompareTo(T other)
        {
            if (other == null)
            {
                return -1;
            }

            return CompareToCore(other);
        }

        protected abstract int CompareToCore(T other);

        #endregion Comparable
    }
}
