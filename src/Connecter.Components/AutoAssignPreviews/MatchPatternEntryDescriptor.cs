/*
 * Immutable description of one kind of pattern entry: its type, display texts, ordering priority
 * and whether it carries a user-typed value. Every property is set once, by the constructor.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    internal class MatchPatternEntryDescriptor: IMatchPatternEntryDescriptor
    {
        public string EntryDisplayName
        {
            get;
            private set;
        }
        public string ExampleString
        {
            get;
            private set;
        }

        public string PreviewString
        {
            get;
            private set;
        }

        public double OrderingPriority
        {
            get;
            private set;
        }

        public bool IsEntryWritable
        {
            get;
            private set;
        }

        public PatternEntryType EntryType
        {
            get;
            private set;
        }

        /// <summary>
        /// hasValue becomes IsEntryWritable, which the serializer checks before writing an entry's
        /// value. A type that needs user text must therefore be created with hasValue set to true.
        /// </summary>
        public MatchPatternEntryDescriptor(PatternEntryType type, string entryDisplayName, string exampleString, 
            string previewString, double orderingPriority, bool hasValue = false)
        {
            EntryType = type;
            EntryDisplayName = entryDisplayName;
            ExampleString = exampleString;
            PreviewString = previewString;
            OrderingPriority = orderingPriority;
            IsEntryWritable = hasValue;
        }
    }
}
