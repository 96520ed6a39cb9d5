/*
 * Holds an ordered list of entries and turns them into an anchored, case-insensitive regex each
 * time a name is tested. Entries are added through Append, which checks AllowedEntryTypes: no type
 * may appear twice in a row, and ItemName, ItemFolderName and ImageFolderName may appear once
 * each. RemoveLastEntry undoes the last append and clears the matching flag. Fixed entries add a
 * stored regex piece, while name entries are filled in at match time from the paths passed to
 * IsMatch and then escaped.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class MatchPattern: IImagesMatchPattern, IItemsMatchPattern, IFoldersMatchPattern
    {
        /// <summary>
        /// Each flag is set when its once-only entry is added and cleared by RemoveLastEntry. While
        /// set, it keeps that type out of AllowedEntryTypes.
        /// </summary>
        private bool mHasFileNameAppended;
        private bool mHasFileFolderNameAppended;
        private bool mHasImageFolderNameAppended;
        /// <summary>
        /// Types this pattern may ever hold; AllowedEntryTypes subtracts the used ones from this
        /// array.
        /// </summary>
        private readonly PatternEntryType[] mAllPatternTypes;
        private readonly List<IMatchPatternEntry> mPatternEntries;
        /// <summary>
        /// Characters escaped with a backslash in literal text. A lone ']' or '}' is already
        /// literal in .NET regex once its opener is escaped.
        /// </summary>
        private static HashSet<char> mRegExSpecialChars = new HashSet<char>(new[]
        {
            '.', '$', '^', '{', '[', '(', '|', ')', '*', '+', '?', '\\'
        });

        public IEnumerable<IMatchPatternEntry> PatternEntries
        {
            get { return mPatternEntries; }
        }

        /// <summary>
        /// Type of the last entry, or None when the list is empty. It stops the same type from
        /// being appended twice in a row.
        /// </summary>
        public PatternEntryType CurrentPatternEntryType
        {
            get;
            private set;
        }

        public PatternEntryType[] AllowedEntryTypes
        {
            get 
            {
                // Example: with Digits last and ItemName used, both Digits and ItemName are
                // removed. ExactString is still allowed, but another Digits is not until a
                // different entry comes between them.
                var lUsed = new List<PatternEntryType>();

                lUsed.Add(CurrentPatternEntryType);

                if (mHasFileFolderNameAppended)
                    lUsed.Add(PatternEntryType.ItemFolderName);

                if (mHasImageFolderNameAppended)
                    lUsed.Add(PatternEntryType.ImageFolderName);

                if (mHasFileNameAppended)
                    lUsed.Add(PatternEntryType.ItemName);

                // Except also drops None and any duplicate types, so the result holds each type at
                // most once.
                return mAllPatternTypes.Except(lUsed).ToArray();
            }
        }

        public bool IsEmpty
        {
            get { return mPatternEntries.Count == 0; }
        }

        public bool IsActive
        {
            get; set;
        }

        /// <summary>
        /// By default every type that has a descriptor is allowed.
        /// </summary>
        public MatchPattern(): this(PatternEntryDescriptors.Descriptors.Select(d => d.EntryType).ToArray())
        { }

        /// <summary>
        /// A new pattern is active and empty; the given array limits which types Append will ever
        /// accept.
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
            return AllowedEntryTypes.Contains(desc.EntryType);
        }
        
        /// <summary>
        /// Returns false when the type is not allowed at this point. The pattern argument is used
        /// only for ExactString, where it is escaped before being stored.
        /// </summary>
        public bool Append(IMatchPatternEntryDescriptor desc, string pattern)
        {
            PatternEntryType type = desc.EntryType;

            if (!CanAppend(desc))
                return false;

            // Set before dispatch so the next AllowedEntryTypes call excludes this type.
            CurrentPatternEntryType = type;

            if (type == PatternEntryType.WordChars)
                return AppendWordChars(desc);
            if (type == PatternEntryType.AlphabetChars)
                return AppendAlphabetChars(desc);
            if (type == PatternEntryType.Digits)
                return AppendDigits(desc);
            if (type == PatternEntryType.SpecialChars)
                return AppendSpecialChars(desc);
            if (type == PatternEntryType.ExactString)
                return AppendExactString(desc, pattern);
            if (type == PatternEntryType.ItemName)
                return AppendItemName(desc);
            if (type == PatternEntryType.ItemFolderName)
                return AppendItemFolderName(desc);
            if (type == PatternEntryType.ImageFolderName)
                return AppendImageFolderName(desc);

            return false;
        }

        /// <summary>
        /// Clears the once-only flag for the removed type so it can be added again. It then resets
        /// the current type to the new last entry's type, or None, which reopens the removed type.
        /// </summary>
        public bool RemoveLastEntry()
        {
            if (mPatternEntries.Count > 0)
            {
                var lastEntry = mPatternEntries.Last();

                if (lastEntry.Descriptor.EntryType == PatternEntryType.ItemName)
                    mHasFileNameAppended = false;

                if (lastEntry.Descriptor.EntryType == PatternEntryType.ImageFolderName)
                    mHasImageFolderNameAppended = false;

                if (lastEntry.Descriptor.EntryType == PatternEntryType.ItemFolderName)
                    mHasFileFolderNameAppended = false;

                mPatternEntries.Remove(lastEntry);

                CurrentPatternEntryType = mPatternEntries.Count > 0 ? mPatternEntries.Last().Descriptor.EntryType : PatternEntryType.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the file name without its extension. ItemFolderName and ImageFolderName entries
        /// both become the item's directory name, and ItemName entries add their stored value.
        /// </summary>
        public bool IsMatch(FilePath itemPath)
        {
            string s = itemPath.FileName.NameWithoutExtension;
            string pattern = GetRegexPattern(itemPath.DirectoryPath.Name);
            return Regex.IsMatch(s, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The folder's own name is both the tested text and the value used for folder-name
        /// entries.
        /// </summary>
        public bool IsMatch(DirectoryPath folderPath)
        {
            string folderName = folderPath.Name.Value;
            string pattern = GetRegexPattern(folderPath.Name);
            return Regex.IsMatch(folderName, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Example: entries ItemName, ExactString ".v" and Digits with an item named Ford give
        /// ^Ford\.v\d+$, which matches the image name "ford.V2".
        /// </summary>
        public bool IsMatch(FilePath imagePath, FilePath itemPath)
        {
            string imageNameWithoutExtesion = imagePath.FileName.NameWithoutExtension;
            string pattern = GetRegexPattern(imagePath.DirectoryPath.Name, itemPath);
            return Regex.IsMatch(imageNameWithoutExtesion, pattern, RegexOptions.IgnoreCase);
        }

        private bool AppendWordChars(IMatchPatternEntryDescriptor desc)
        {
            // Any mix of letters, digits, non-word characters and underscores, including none at
            // all.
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
            // Underscore is added because \W alone does not cover it, as _ counts as a word
            // character.
            return AppendCore(desc, @"(\W|_)+");
        }

        private bool AppendExactString(IMatchPatternEntryDescriptor desc, string value)
        {
            return AppendCore(desc, EscapeRegExEntryValue(value));
        }

        /// <summary>
        /// Alongside the AllowedEntryTypes check, the flag refuses a second ItemName. The empty
        /// stored piece is replaced at match time when an item path is given.
        /// </summary>
        private bool AppendItemName(IMatchPatternEntryDescriptor desc)
        {
            if (mHasFileNameAppended)
                return false;

            mHasFileNameAppended = true;
            return AppendCore(desc, string.Empty);
        }

        private bool AppendItemFolderName(IMatchPatternEntryDescriptor descr)
        {
            if (mHasFileFolderNameAppended)
                return false;

            mHasFileFolderNameAppended = true;
            return AppendCore(descr, string.Empty);
        }

        private bool AppendImageFolderName(IMatchPatternEntryDescriptor descr)
        {
            if (mHasImageFolderNameAppended)
                return false;

            mHasImageFolderNameAppended = true;
            return AppendCore(descr, string.Empty);
        }

        /// <summary>
        /// Every accepted append ends here and always returns true.
        /// </summary>
        private bool AppendCore(IMatchPatternEntryDescriptor desc, string pattern)
        {
            mPatternEntries.Add(new MatchPatternEntry(desc, pattern));
            return true;
        }

        /// <summary>
        /// Wrapping the pieces in ^ and $ forces the whole name to match. When
        /// itemPathForPreviewMatch is given, it supplies ItemName and ItemFolderName; otherwise
        /// ItemFolderName uses folderName and ItemName falls back to its stored value.
        /// </summary>
        private string GetRegexPattern(DirectoryName folderName, FilePath itemPathForPreviewMatch = null)
        {
            var builder = new StringBuilder("^");
           
            foreach(var entry in PatternEntries)
            {
                if (!itemPathForPreviewMatch.IsNullOrEmpty() && entry.Descriptor.EntryType == PatternEntryType.ItemName)
                {
                    // Substituted names are escaped so that dots or brackets in them match
                    // literally.
                    builder.Append(EscapeRegExEntryValue(itemPathForPreviewMatch.FileName.NameWithoutExtension));
                }
                else if (entry.Descriptor.EntryType == PatternEntryType.ItemFolderName)
                {
                    if (!itemPathForPreviewMatch.IsNullOrEmpty())
                    {
                        builder.Append(EscapeRegExEntryValue(itemPathForPreviewMatch.DirectoryPath.Name.Value));
                    }
                    else
                    {
                        builder.Append(EscapeRegExEntryValue(folderName.Value));
                    }
                }
                else if (entry.Descriptor.EntryType == PatternEntryType.ImageFolderName)
                {
                    builder.Append(EscapeRegExEntryValue(folderName.Value));
                }
                else
                {
                    // Fixed entries add their stored regex piece unchanged.
                    builder.Append(entry.Value);
                }
            }
            builder.Append("$");

            return builder.ToString();
        }

        /// <summary>
        /// Example: "a.b(1)" becomes "a\.b\(1\)". Null or empty input gives an empty string.
        /// </summary>
        private string EscapeRegExEntryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var result = new StringBuilder();
            foreach (var c in value)
            {
                if (mRegExSpecialChars.Contains(c))
                    result.Append(@"\");

                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Both interface overloads cast to MatchPattern, so comparing against another
        /// implementation throws InvalidCastException.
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
        /// Patterns are equal when IsActive matches and every position has the same entry type and
        /// value. Identical entries with different IsActive values are unequal.
        /// </summary>
        public bool Equals(MatchPattern other)
        {
            if (this.mPatternEntries.Count != other.mPatternEntries.Count || other.IsActive != IsActive)
                return false;

            for(int i = 0; i < this.mPatternEntries.Count; i++)
            {
                var left = mPatternEntries[i];
                var right = other.mPatternEntries[i];

                if (left.Descriptor.EntryType != right.Descriptor.EntryType || left.Value != right.Value)
                    return false;
            }
            return true;
        }
    }
}
