using System;

namespace Connecter
{
    /// <summary>
    /// A closed range of comparable values: both Start and End are inside it.
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        public T Start { get; private set; }

        public T End { get; private set; }

        public Range(T start, T end)
        {
            Start = start;
            End = end;
        }

        public bool IsInRange(T value)
        {
            return Start.CompareTo(value) <= 0 && value.CompareTo(End) <= 0;
        }

        public bool IsNotInRange(T value)
        {
            return !IsInRange(value);
        }
    }
}
