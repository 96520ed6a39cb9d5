/*
 * Keeps an ordered list of typed entries and matches names against a regex built from them,
 * case-insensitively and anchored at both ends. Fixed types contribute fixed fragments,
 * ExactString contributes escaped text, and the three name types are filled at match time with
 * item or folder names. Appending is constrained: only constructor-allowed types, never the same
 * type twice in a row, and each name type at most once. The same class serves as item, image and
 * folder pattern through its interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class MatchPattern : 
		IImagesMatchPattern,
		IItemsMatchPattern,
		IFoldersMatchPattern,
		IMatchPattern
	{
		public IEnumerable<IMatchPatternEntry> PatternEntries
		{
			get { return mPatternEntries; }
		}

		/// <summary>
		/// Type of the last entry, or None when empty; AllowedEntryTypes excludes it so one type
		/// can't be appended twice in a row.
		/// </summary>
		public PatternEntryType CurrentPatternEntryType { get; private set; }
		
		/// <summary>
		/// Recomputed on each read: constructor types minus the current type and any name type
		/// already present. For example, allowed {WordChars, Digits, ItemName} with entries
		/// [ItemName, Digits] leaves only WordChars.
		/// </summary>
		public IReadOnlyList<PatternEntryType> AllowedEntryTypes
		{
			get
			{
				var nonAllowedList = new List<PatternEntryType>();
				nonAllowedList.Add(CurrentPatternEntryType);
				if (mHasFileFolderNameAppended)
				{
					nonAllowedList.Add(PatternEntryType.ItemFolderName);
				}
				if (mHasImageFolderNameAppended)
				{
					nonAllowedList.Add(PatternEntryType.ImageFolderName);
				}
				if (mHasFileNameAppended)
				{
					nonAllowedList.Add(PatternEntryType.ItemName);
				}
				var allowedList = mAllPatternTypes.Except(nonAllowedList).ToArray();
				
				return allowedList;
			}
		}

		/// <summary>
		/// Counts entries only and is independent of IsActive.
		/// </summary>
		public bool IsEmpty { get { return mPatternEntries.Count == 0; } }
		public bool IsActive { get; set; }

		/// <summary>
		/// Allows every type listed in PatternEntryDescriptors.Descriptors.
		/// </summary>
		public MatchPattern()
			: this(PatternEntryDescriptors.Descriptors.Select(d => d.EntryType).ToArray())
		{
		}

		/// <summary>
		/// The sequence is stored by reference and enumerated again on each AllowedEntryTypes read;
		/// new patterns start active and empty.
		/// </summary>
		public MatchPattern(IEnumerable<PatternEntryType> allowedEntryTypes)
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
		/// Returns false without changes when the type is not allowed. The pattern text is used
		/// only for ExactString; other types store a fixed fragment or an empty string.
		/// </summary>
		public bool Append(IMatchPatternEntryDescriptor desc, string pattern)
		{
			if (!CanAppend(desc))
			{
				return false;
			}

			var entryType = desc.EntryType;
			CurrentPatternEntryType = entryType;

			if (entryType == PatternEntryType.WordChars)
			{
				return AppendWordChars(desc);
			}
			else if (entryType == PatternEntryType.AlphabetChars)
			{
				return AppendAlphabetChars(desc);
			}
			else if (entryType == PatternEntryType.Digits)
			{
				return AppendDigits(desc);
			}
			else if (entryType == PatternEntryType.SpecialChars)
			{
				return AppendSpecialChars(desc);
			}
			else if (entryType == PatternEntryType.ExactString)
			{
				return AppendExactString(desc, pattern);
			}
			else if (entryType == PatternEntryType.ItemName)
			{
				return AppendItemName(desc);
			}
			else if (entryType == PatternEntryType.ItemFolderName)
			{
				return AppendItemFolderName(desc);
			}
			else if (entryType == PatternEntryType.ImageFolderName)
			{
				return AppendImageFolderName(desc);
			}
			return false;
		}

		/// <summary>
		/// Clears the once-only flag of the removed type and restores the current type from the new
		/// last entry, so both become appendable again; false when already empty.
		/// </summary>
		public bool RemoveLastEntry()
		{
			if (mPatternEntries.Count > 0)
			{
				var last = mPatternEntries.Last(); 
				if (last.Descriptor.EntryType == PatternEntryType.ItemName)
				{
					mHasFileNameAppended = false;
				}
				if (last.Descriptor.EntryType == PatternEntryType.ImageFolderName)
				{
					mHasImageFolderNameAppended = false;
				}
				if (last.Descriptor.EntryType == PatternEntryType.ItemFolderName)
				{
					mHasFileFolderNameAppended = false;
				}
				mPatternEntries.Remove(last);
				if (mPatternEntries.Count <= 0)
				{
					CurrentPatternEntryType = PatternEntryType.None;
				}
				else
				{
					CurrentPatternEntryType =
						mPatternEntries.Last().Descriptor.EntryType;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Without an item path, both folder-name types take this file's directory name and
		/// ItemName adds nothing. For example, [ItemFolderName, Digits] on Shoes/Shoes12 gives
		/// ^Shoes\d+$, which matches.
		/// </summary>
		public bool IsMatch(FilePath itemPath)
		{
			var isMatch = 
				Regex.IsMatch(
					itemPath.FileName.NameWithoutExtension,
					GetRegexPattern(itemPath.DirectoryPath.Name),
					RegexOptions.IgnoreCase);

			return isMatch;
		}

		/// <summary>
		/// Folder-name entries take this folder's own name, so [ImageFolderName] matches every
		/// folder.
		/// </summary>
		public bool IsMatch(DirectoryPath folderPath)
		{
			var isMatch = 
				Regex.IsMatch(
					folderPath.Name.Value,
					GetRegexPattern(folderPath.Name),
					RegexOptions.IgnoreCase);

			return isMatch;
		}

		/// <summary>
		/// ItemName becomes the item's name without extension, ItemFolderName the item's directory
		/// name and ImageFolderName the image's. For example, item red with [ItemName,
		/// SpecialChars, Digits] gives ^red(\W|_)+\d+$, matching red_01 and RED-2.
		/// </summary>
		public bool IsMatch(FilePath imagePath, FilePath itemPath)
		{
			var matchAgainst = 
				Regex.IsMatch(
					imagePath.FileName.NameWithoutExtension,
					GetRegexPattern(imagePath.DirectoryPath.Name, itemPath),
					RegexOptions.IgnoreCase);

			return matchAgainst;
		}

		private bool AppendWordChars(IMatchPatternEntryDescriptor desc)
		{
			// Uses * rather than +, so this entry may match empty text, unlike the other fixed
			// fragments.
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
			return AppendCore(desc, @"(\W|_)+");
		}

		private bool AppendExactString(IMatchPatternEntryDescriptor desc, string value)
		{
			// The text is stored raw and escaped only in GetRegexPattern, so serialization writes
			// the text exactly as entered.
			return AppendCore(desc, value);
		}

		private bool AppendItemName(IMatchPatternEntryDescriptor desc)
		{
			if (mHasFileNameAppended)
			{
				return false;
			}
			// The flag stays set while the entry is anywhere in the list and is cleared only when
			// RemoveLastEntry removes that entry.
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
			mPatternEntries.Add(new MatchPatternEntry(desc, pattern));
			return true;
		}

		private string GetRegexPattern(
			DirectoryName folderName,
			FilePath itemPathForPreviewMatch = null)
		{
			// The ^ here and the $ at the end force the whole name to match, not just a part of
			// it.
			var builder = new StringBuilder("^");

			foreach (var entry in PatternEntries)
			{
				if (!itemPathForPreviewMatch.IsNullOrEmpty() &&
					entry.Descriptor.EntryType == PatternEntryType.ItemName)
				{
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
				else if (entry.Descriptor.EntryType == PatternEntryType.ExactString)
				{
					builder.Append(EscapeRegExEntryValue(entry.Value));
				}
				else
				{
					// Values of the fixed types are regex fragments and are appended unescaped.
					builder.Append(entry.Value);
				}
			}
			builder.Append("$");
			return builder.ToString();
		}

		/// <summary>
		/// Prefixes each character from mRegExSpecialChars with a backslash; for example, a.b(1)
		/// becomes a\.b\(1\). Characters such as - or ] pass through unchanged.
		/// </summary>
		private string EscapeRegExEntryValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			var builder = new StringBuilder();

			foreach (var ch in value)
			{
				if (mRegExSpecialChars.Contains(ch))
				{
					builder.Append("\\");
				}
				builder.Append(ch);
			}
			return builder.ToString();
		}

		private static readonly HashSet<char> mRegExSpecialChars = 
			new HashSet<char>(new char[] { '.', '$', '^', '{', '[', '(', '|', ')', '*', '+', '?', '\\' });

		#region Equality comparison
		
		/// <summary>
		/// The argument must be a MatchPattern; any other implementation makes the cast throw.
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
		/// Compares IsActive, entry count, and each position's type and value, so order matters:
		/// [Digits, ExactString a] differs from [ExactString a, Digits]. Allowed types are not
		/// compared.
		/// </summary>
		public bool Equals(MatchPattern other)
		{
			if (mPatternEntries.Count != other.mPatternEntries.Count ||
				other.IsActive != IsActive)
			{
				return false;
			}

			for (int i = 0; i < mPatternEntries.Count; i++)
			{
				var currEntry = mPatternEntries[i];
				var otherEntry = other.mPatternEntries[i];
				var entriesAreDifferent =
					currEntry.Descriptor.EntryType != otherEntry.Descriptor.EntryType ||
					currEntry.Value != otherEntry.Value;

				if (entriesAreDifferent)
				{
					return false;
				}
			}
			return true;
		}

		#endregion // Equality comparison

		/// <summary>
		/// Constructor-allowed types that AllowedEntryTypes filters on each read.
		/// </summary>
		private readonly IEnumerable<PatternEntryType> mAllPatternTypes;
		private readonly List<IMatchPatternEntry> mPatternEntries;
		/// <summary>
		/// Once-only flags for ItemName, ItemFolderName and ImageFolderName, kept in step with the
		/// entry list by the Append helpers and RemoveLastEntry.
		/// </summary>
		private bool mHasFileNameAppended;
		private bool mHasFileFolderNameAppended;
		private bool mHasImageFolderNameAppended;
	}
}
