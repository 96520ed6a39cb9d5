/*
 * Builds file and folder name patterns from an ordered list of typed entries and tests paths
 * against them as case-insensitive regular expressions anchored with ^ and $. Character-class
 * entries store a fixed regex fragment, and literal text is stored escaped. The name entries (item
 * name, file folder name, image folder name) store nothing and are replaced by the escaped real
 * name each time a match runs. AllowedEntryTypes controls appending: it excludes the type just
 * appended and any name type already present, and RemoveLastEntry undoes those exclusions.
 * MatchPatternEntryDescriptor carries each entry kind's display data and whether it has a value.
 */
using Connecter.IO;
using Connecter.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Connecter.Model.Tools
{
    /// <summary>
    /// Describes one kind of pattern entry. IsEntryWritable comes from the hasValue argument, and
    /// the serializer uses it to decide whether an entry's value is written out.
    /// </summary>
    internal class MatchPatternEntryDescriptor : IMatchPatternEntryDescriptor
    {
        public string EntryDisplayName { get; private set; }
        public string ExampleString { get; private set; }
        public string PreviewString { get; private set; }
        public double OrderingPriority { get; private set; }
        public bool IsEntryWritable { get; private set; }
        public PatternEntryType EntryType { get; private set; }

        //--------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------

        public MatchPatternEntryDescriptor(PatternEntryType type, string entryDisplayName, string exampleString,
            string previewString, double orderingPriority, bool hasValue = false)
        {
            this.EntryType = type;
            this.EntryDisplayName = entryDisplayName;
            this.ExampleString = exampleString;
            this.PreviewString = previewString;
            this.OrderingPriority = orderingPriority;
            this.IsEntryWritable = hasValue;
        }
    }

    internal class MatchPattern : IImagesMatchPattern, IItemsMatchPattern, IFoldersMatchPattern, IMatchPattern
    {
        /// <summary>
        /// Characters that EscapeRegExEntryValue prefixes with a backslash so that literal text
        /// matches as itself.
        /// </summary>
        private static HashSet<char> mRegExSpecialChars = new HashSet<char>(new[] { '.', '$', '^', '{', '[', '(', '|', ')', '*', '+', '?', '\\' });

        /// <summary>
        /// These three flags record which once-only name entries are present. They exclude those
        /// types from AllowedEntryTypes and are cleared when RemoveLastEntry removes the matching
        /// entry.
        /// </summary>
        private bool mHasFileNameAppended;
        private bool mHasFileFolderNameAppended;
        private bool mHasImageFolderNameAppended;
        /// <summary>
        /// The full set of entry types this pattern may ever hold, as given to the constructor.
        /// </summary>
        private readonly PatternEntryType[] mAllPatternTypes;
        private readonly List<IMatchPatternEntry> mPatternEntries;

        public IEnumerable<IMatchPatternEntry> PatternEntries { get { return mPatternEntries; } }
        public PatternEntryType CurrentPatternEntryType { get; private set; }
        /// <summary>
        /// Starts from the full set and removes the current type and any name type already
        /// appended. For example, right after Digits is appended Digits is excluded, so two Digits
        /// entries can never be adjacent. Except also removes duplicate values from the result.
        /// </summary>
        public PatternEntryType[] AllowedEntryTypes
        {
            get
            {
                var exceptList = new List<PatternEntryType>();
                exceptList.Add(CurrentPatternEntryType);
                if (mHasFileFolderNameAppended)
                {
                    exceptList.Add(PatternEntryType.FileFolderName);
                }
                if (mHasImageFolderNameAppended)
                {
                    exceptList.Add(PatternEntryType.ImageFolderName);
                }
                if (mHasFileNameAppended)
                {
                    exceptList.Add(PatternEntryType.ItemName);
                }
                var allowed = mAllPatternTypes.Except(exceptList).ToArray();
                return allowed;
            }
        }

        public bool IsEmpty { get { return mPatternEntries.Count == 0; } }
        public bool IsActive { get; set; }

        //---------------------------------------------------------------------------------------------------------------------
        // IMatchPattern Methods
        //---------------------------------------------------------------------------------------------------------------------

        public MatchPattern()
            : this(PatternEntryDescriptors.Descriptors.Select(d => d.EntryType).ToArray())
        { }

        /// <summary>
        /// CurrentPatternEntryType starts at None, so None is excluded from the allowed types of an
        /// empty pattern.
        /// </summary>
        public MatchPattern(PatternEntryType[] allowedEntryTypes)
        {
            IsActive = true;
            mPatternEntries = new List<IMatchPatternEntry>();
            mAllPatternTypes = allowedEntryTypes;
            CurrentPatternEntryType = PatternEntryType.None;
        }

        public bool CanAppend(IMatchPatternEntryDescriptor desc)
        {
            var result = AllowedEntryTypes.Contains(desc.EntryType);
            return result;
        }

        /// <summary>
        /// The pattern argument is used only for VariableString entries; every other type ignores
        /// it. A type that fails CanAppend returns false and leaves the pattern unchanged.
        /// </summary>
        public bool Append(IMatchPatternEntryDescriptor desc, string pattern)
        {
            var type = desc.EntryType;
            if (!CanAppend(desc))
            {
                return false;
            }

            // Recorded before dispatch, so AllowedEntryTypes excludes this type for the next
            // append.
            CurrentPatternEntryType = type;
            if (type == PatternEntryType.WordChars)
            {
                return AppendWordChars(desc);
            }
            else if (type == PatternEntryType.AlphabetChars)
            {
                return AppendAlphabetChars(desc);
            }
            else if (type == PatternEntryType.Digits)
            {
                return AppendDigits(desc);
            }
            else if (type == PatternEntryType.SpecialChars)
            {
                return AppendSpecialChars(desc);
            }
            else if (type == PatternEntryType.VariableString)
            {
                return AppendExactString(desc, pattern);
            }
            else if (type == PatternEntryType.ItemName)
            {
                return AppendItemName(desc);
            }
            else if (type == PatternEntryType.FileFolderName)
            {
                return AppendItemFolderName(desc);
            }
            else if (type == PatternEntryType.ImageFolderName)
            {
                return AppendImageFolderName(desc);
            }

            return false;
        }

        /// <summary>
        /// Removes the last entry and clears its once-only flag if it had one. The current type
        /// then falls back to the new last entry's type, or to None when the list becomes empty.
        /// Returns false only when the list is already empty.
        /// </summary>
        public bool RemoveLastEntry()
        {
            if (mPatternEntries.Count > 0)
            {
                var lastEntry = mPatternEntries.Last();
                if (lastEntry.Descriptor.EntryType == PatternEntryType.ItemName)
                {
                    mHasFileNameAppended = false;
                }

                if (lastEntry.Descriptor.EntryType == PatternEntryType.ImageFolderName)
                {
                    mHasImageFolderNameAppended = false;
                }

                if (lastEntry.Descriptor.EntryType == PatternEntryType.FileFolderName)
                {
                    mHasFileFolderNameAppended = false;
                }

                mPatternEntries.Remove(lastEntry);

                CurrentPatternEntryType = mPatternEntries.Count > 0
                    ? mPatternEntries.Last().Descriptor.EntryType
                    : PatternEntryType.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the file name without its extension, and the file's parent folder name fills
        /// both folder-name entries. For example, entries [FileFolderName, SpecialChars, Digits]
        /// and the file Chairs\Chairs_01.max give ^Chairs(\W|_)+\d+$, which matches "Chairs_01". An
        /// ItemName entry adds its empty stored value here.
        /// </summary>
        public bool IsMatch(Connecter.IO.FilePath itemPath)
        {
            var pattern = GetRegexPattern(itemPath.DirectoryPath.Name);
            var result = Regex.IsMatch(itemPath.FileName.NameWithoutExtension, pattern, RegexOptions.IgnoreCase);
            return result;
        }

        /// <summary>
        /// The folder's own name serves both as the substituted folder name and as the text being
        /// matched.
        /// </summary>
        public bool IsMatch(Connecter.IO.DirectoryPath folderPath)
        {
            var pattern = GetRegexPattern(folderPath.Name);
            var result = Regex.IsMatch(folderPath.Name.Value, pattern, RegexOptions.IgnoreCase);
            return result;
        }

        /// <summary>
        /// Matches an image against its item. ItemName becomes the item's escaped name,
        /// FileFolderName becomes the item's folder name, and ImageFolderName becomes the image's
        /// folder name. For example, [ItemName, SpecialChars, Digits] with item Chair.max and image
        /// Chair_1.jpg gives ^Chair(\W|_)+\d+$, which matches "Chair_1".
        /// </summary>
        public bool IsMatch(FilePath imagePath, FilePath itemPath)
        {
            var pattern = GetRegexPattern(imagePath.DirectoryPath.Name, itemPath);
            var result = Regex.IsMatch(imagePath.FileName.NameWithoutExtension, pattern, RegexOptions.IgnoreCase);
            return result;
        }

        private bool AppendWordChars(IMatchPatternEntryDescriptor desc)
        {
            // Zero or more letters, digits, non-word characters or underscores, so this entry can
            // also match nothing.
            return AppendCore(desc, @"(\p{L}|\d|\W|_)*");
        }

        private bool AppendAlphabetChars(IMatchPatternEntryDescriptor desc)
        {
            return AppendCore(desc, @"\p{L}+");
        }

        private bool AppendDigits(IMatchPatternEntryDescriptor desc)
        {
            return AppendCore(desc, @"\d+");
        }

        private bool AppendSpecialChars(IMatchPatternEntryDescriptor desc)
        {
            // One or more non-word characters or underscores.
            return AppendCore(desc, @"(\W|_)+");
        }

        private bool AppendExactString(IMatchPatternEntryDescriptor desc, string value)
        {
            // The user's text is escaped so that it matches literally inside the regex.
            var escapedString = EscapeRegExEntryValue(value);
            return AppendCore(desc, escapedString);
        }

        /// <summary>
        /// Name entries store an empty value because GetRegexPattern substitutes the real name at
        /// match time.
        /// </summary>
        private bool AppendItemName(IMatchPatternEntryDescriptor desc)
        {
            if (mHasFileNameAppended)
            {
                return false;
            }

            mHasFileNameAppended = true;
            return AppendCore(desc, string.Empty);
        }

        private bool AppendItemFolderName(IMatchPatternEntryDescriptor descr)
        {
            if (mHasFileFolderNameAppended)
            {
                return false;
            }

            mHasFileFolderNameAppended = true;
            return AppendCore(descr, string.Empty);
        }

        private bool AppendImageFolderName(IMatchPatternEntryDescriptor descr)
        {
            if (mHasImageFolderNameAppended)
            {
                return false;
            }

            mHasImageFolderNameAppended = true;
            return AppendCore(descr, string.Empty);
        }

        private bool AppendCore(IMatchPatternEntryDescriptor desc, string pattern)
        {
            var entry = new MatchPatternEntry(desc, pattern);
            mPatternEntries.Add(entry);
            return true;
        }

        /// <summary>
        /// Joins the entries in order between ^ and $, so the whole name must match and not just
        /// part of it. When an item path is given, ItemName and FileFolderName come from that item;
        /// without one, ItemName falls through to its empty stored value.
        /// </summary>
        private string GetRegexPattern(DirectoryName folderName, FilePath itemPathForPreviewMatch = null)
        {
            var sb = new StringBuilder("^");

            foreach (var entry in PatternEntries)
            {
                if (!itemPathForPreviewMatch.IsNullOrEmpty() &&
                    entry.Descriptor.EntryType == PatternEntryType.ItemName)
                {
                    sb.Append(EscapeRegExEntryValue(itemPathForPreviewMatch.FileName.NameWithoutExtension));
                    continue;
                }
                if (entry.Descriptor.EntryType == PatternEntryType.FileFolderName)
                {
                    if (!itemPathForPreviewMatch.IsNullOrEmpty())
                    {
                        sb.Append(EscapeRegExEntryValue(itemPathForPreviewMatch.DirectoryPath.Name.Value));
                    }
                    else
                    {
                        sb.Append(EscapeRegExEntryValue(folderName.Value));
                    }
                    continue;
                }
                // ImageFolderName always uses folderName, the folder of the path being tested.
                if (entry.Descriptor.EntryType == PatternEntryType.ImageFolderName)
                {
                    sb.Append(EscapeRegExEntryValue(folderName.Value));
                }
                else
                {
                    sb.Append(entry.Value);
                }
            }

            sb.Append("$");
            return sb.ToString();
        }

        /// <summary>
        /// Puts a backslash before each special character, so "a.b(1)" becomes "a\.b\(1\)". Null or
        /// empty input gives an empty string.
        /// </summary>
        private string EscapeRegExEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            foreach (var ch in value)
            {
                if (mRegExSpecialChars.Contains(ch))
                {
                    sb.Append(@"\");
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Casts to MatchPattern, so passing another implementation of the interface throws
        /// InvalidCastException.
        /// </summary>
        public bool Equals(IMatchPattern other)
        {
            return Equals((MatchPattern)other);
        }

        public bool Equals(IImagesMatchPattern other)
        {
            return Equals((MatchPattern)other);
        }

        /// <summary>
        /// Two patterns are equal when they have the same IsActive value, the same number of
        /// entries, and the same type and value at each position. The once-only flags and the
        /// allowed types are not compared.
        /// </summary>
        public bool Equals(MatchPattern other)
        {
            if (mPatternEntries.Count != other.mPatternEntries.Count || other.IsActive != IsActive)
            {
                return false;
            }

            for (var i = 0; i < mPatternEntries.Count; i++)
            {
                var left = mPatternEntries[i];
                var right = other.mPatternEntries[i];
                if (left.Descriptor.EntryType != right.Descriptor.EntryType || left.Value != right.Value)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Inactive pattern with no entries whose allowed types are a single default enum value.
    /// </summary>
    internal class EmptyMatchPattern : MatchPattern
    {
        public EmptyMatchPattern()
            : base(new PatternEntryType[1])
        {
            IsActive = false;
        }
    }
}
