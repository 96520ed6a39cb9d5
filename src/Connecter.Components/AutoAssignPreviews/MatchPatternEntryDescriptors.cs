/*
 * Defines read-only descriptions of the entries a match pattern can contain, plus a fixed
 * catalogue of eight of them, one per entry type. Each descriptor pairs a PatternEntryType with a
 * display name, an example text, a preview text, an ordering priority and a writable flag. All
 * values are set once in the constructor and exposed through private setters, so a descriptor
 * never changes after it is built.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
    class MatchPatternEntryDescriptor : IMatchPatternEntryDescriptor
    {
        public string EntryDisplayName { get; private set; }

        public string ExampleString { get; private set; }

        public string PreviewString { get; private set; }

        /// <summary>
        /// A double, and ties are allowed; the catalogue uses whole numbers 1 through 7.
        /// </summary>
        public double OrderingPriority { get; private set; }

        public bool IsEntryWritable { get; private set; }

        /// <summary>
        /// EntryType is the only field that links a descriptor to pattern logic; the other values
        /// are display text or ordering.
        /// </summary>
        public PatternEntryType EntryType { get; private set; }


        /// <summary>
        /// hasValue becomes IsEntryWritable, which marks entries that carry text typed by the user.
        /// </summary>
        public MatchPatternEntryDescriptor(PatternEntryType type, string entryDisplayName, string exampleString, string previewString, double orderingPriority, bool hasValue = false)
        {
            // The constructor copies its arguments straight into the properties without checking
            // for null or duplicates.
            EntryType = type;
            EntryDisplayName = entryDisplayName;
            ExampleString = exampleString;
            PreviewString = previewString;
            OrderingPriority = orderingPriority;
            IsEntryWritable = hasValue;
        }
    }

    /// <summary>
    /// Readonly fixes only the field's reference to the array, not the elements inside it.
    /// </summary>
    static class PatternEntryDescriptors
    {
        /// <summary>
        /// Shared catalogue read by every builder. Each EntryType must appear only once, because
        /// builders index it with ToDictionary and First. Only ExactChar is writable. Both
        /// directory entries share ordering priority 7.
        /// </summary>
        public static readonly IEnumerable<IMatchPatternEntryDescriptor> Descriptors = new MatchPatternEntryDescriptor[]
        {
            new MatchPatternEntryDescriptor(PatternEntryType.AlphabetChars, "alphabetChar", "(e.g. car, Tree, ABC)", "something", 1),
            new MatchPatternEntryDescriptor(PatternEntryType.Digits, "digits", "(e.g. 01, 123, 1000, 5669)", "123", 2),
            new MatchPatternEntryDescriptor(PatternEntryType.ExactString, "exactChar", "(e.g. preview, WIP, new)", "Connecter", 3, true),
            new MatchPatternEntryDescriptor(PatternEntryType.ItemName, "3d file’s name", "(e.g. scene.max)", "3d file’s name", 4),
            new MatchPatternEntryDescriptor(PatternEntryType.SpecialChars, "specialSymbol", "(e.g. / , ? , - , | , ~ )", "_", 5),
            new MatchPatternEntryDescriptor(PatternEntryType.WordChars, "anyChar", "(just anything)", "s0meth1ng", 6),
            new MatchPatternEntryDescriptor(PatternEntryType.ItemFolderName, "3d file folder name", "(e.g. 3dFiles)", "3d file's folder", 7),
            new MatchPatternEntryDescriptor(PatternEntryType.ImageFolderName, "image folder name", "(e.g. previews, images)", "Image file's folder", 7),
        };        
    }
}
