/*
 * Holds one pattern entry's descriptor and the value used to build its regex; Clone returns a new
 * entry sharing the same descriptor and value.
 */
using System;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class MatchPatternEntry: IMatchPatternEntry
    {
        public IMatchPatternEntryDescriptor Descriptor
        {
            get;
            private set;
        }

        public string Value
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns false and keeps the old value when the new one is null or empty, equals the
        /// current value, or belongs to a non-writable descriptor; otherwise it assigns and returns
        /// true.
        /// </summary>
        public bool SetValue(string value)
        {
            if (string.IsNullOrEmpty(value) 
                || string.Equals(Value, value)
                || !Descriptor.IsEntryWritable)
                return false;

            Value = value;
            return true;
        }

        public MatchPatternEntry(IMatchPatternEntryDescriptor descriptor, string value)
        {
            Descriptor = descriptor;
            Value = value;
        }

        public MatchPatternEntry Clone()
        {
            return new MatchPatternEntry(this.Descriptor, this.Value);
        }
    }
}
