/*
 * Splits a file name (without its extension) into a title and a trailing number. Results are
 * cached in a static, case-insensitive map keyed by that name.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Connecter.ViewModels.Gallery
{
    class ItemNameWithoutSuffixesExtrator : IItemNameExtractor
    {
        /// <summary>
        /// The map is shared by all instances. Names differing only in case share one entry, taken
        /// from the first name seen.
        /// </summary>
        static readonly Dictionary<string, FileNameInfo> mItemNameToTitleMap = new Dictionary<string, FileNameInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Matches trailing separator characters followed by trailing digits. For "Photo_012" the
        /// match is "_012", and group 1 is "012".
        /// </summary>
        const string NumberRegExPattern = @"[\s\W_]*(\d*\Z)";

        public FileNameInfo Extract(FileName fileName)
        {
            FileNameInfo result = null;
            if (!mItemNameToTitleMap.TryGetValue(fileName.NameWithoutExtension, out result))
            {
                result = ExtractInfo(fileName);
                mItemNameToTitleMap.Add(fileName.NameWithoutExtension, result);
            }

            return result;
        }

        FileNameInfo ExtractInfo(FileName fileName)
        {
            FileNameInfo result;
            var match = Regex.Match(fileName.NameWithoutExtension, NumberRegExPattern, RegexOptions.IgnoreCase);
            var number = 0;
            // A name with no trailing digits yields an empty group, and so does a digit run too
            // large for int. Either way, TryParse fails and the whole name becomes the title with
            // number -1.
            if (match.Success && int.TryParse(match.Groups[1].Value, out number))
            {
                // A name made only of separators and digits, such as "012", matches entirely and
                // gets a null title.
                if (match.Length == fileName.NameWithoutExtension.Length)
                {
                    result = new FileNameInfo(null, number);
                }
                else
                {
                    // Removes the matched suffix, so "Photo_012" becomes title "Photo" with number
                    // 12.
                    result = new FileNameInfo(fileName.NameWithoutExtension.Substring(0, fileName.NameWithoutExtension.Length - match.Length), number);
                }
            }
            else
            {
                result = new FileNameInfo(fileName.NameWithoutExtension, -1);
            }

            return result;
        }
    }
}
