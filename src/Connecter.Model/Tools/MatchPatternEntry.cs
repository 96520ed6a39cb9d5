using Connecter.Tools;

namespace Connecter.Model.Tools
{
    /// <summary>
    /// A single entry of a match pattern: a descriptor that fixes its kind and writability, plus
    /// the current text value.
    /// </summary>
    class MatchPatternEntry : IMatchPatternEntry
    {
        #region Properties

        public IMatchPatternEntryDescriptor Descriptor { get; private set; }

        public string Value { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the value of this pattern entry, <b>if it is possible</b>.
        /// </summary>
        /// <param name="value">The new pattern value.</param>
        /// <returns>
        /// <c>true</c> if the value was set, otherwise <c>false</c>.
        /// </returns>
        public bool SetValue(string value)
        {
            // A null or empty value, an unchanged value or a read-only descriptor all leave the
            // entry untouched and report false.
            if (string.IsNullOrEmpty(value) ||
                string.Equals(Value, value) ||         // pattern is not different enough
                !Descriptor.IsEntryWritable)           // pattern is read only
                return false;

            Value = value;

            return true;
        }

        #endregion Methods

        #region Constructor(s)

        public MatchPatternEntry(IMatchPatternEntryDescriptor descriptor, string value)
        {
            Descriptor = descriptor;
            Value      = value;
        }

        #endregion Constructor(s)

        /// <summary>
        /// The clone shares the same descriptor instance; only the entry itself is new, so edits to
        /// the copy's value do not reach the original.
        /// </summary>
        public MatchPatternEntry Clone()
        {
            return new MatchPatternEntry(Descriptor, Value);
        }
    }
}
