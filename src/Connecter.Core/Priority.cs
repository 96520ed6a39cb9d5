/*
 * Value object for a numeric priority that is compared, equated and hashed by its double value;
 * real priorities are at least 1, while the shared None instance holds 0 and so sorts below all of
 * them.
 */
using System;
using sybelio;

namespace Connecter
{
    public class Priority : ValueObject<Priority>, IComparable<Priority>, IComparable
    {
        public static readonly Priority None = new Priority();

        public bool IsNone
        {
            get { return Value == 0; }
        }

        public double Value
        {
            get; private set;
        }

        private Priority()
        {
        }

        public Priority(double value)
        {
            // Values below 1, such as 0.5, are rejected, so 0 stays reserved for None.
            if(value < 1)
            {
                throw new ArgumentException("Value should be greater than 1");
            }
            Value = value;
        }

        protected override bool EqualsCore(Priority other)
        {
            return other.Value == Value;
        }

        protected override int GetHashCodeCore()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as Priority);
        }

        public int CompareTo(Priority other)
        {
            // A null other, which is also what CompareTo(object) passes for non-Priority objects,
            // counts as smaller.
            if(other == null)
            {
                return 1;
            }
            return Value.CompareTo(other.Value);
        }
    }
}
