/*
 * Provides a fixed table of eight pattern entry descriptors, one for each PatternEntryType shown
 * here. Each entry pairs the type with a label, an example hint, a sample value, a number and a
 * flag. The numbers run 1 through 7, with 7 used twice, and ExactString is the only entry built
 * with true as its last argument.
 */
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
    internal static class PatternEntryDescriptors
    {
        /// <summary>
        /// The array is built once when the class is first used, and every reader shares that one
        /// instance. Because it is typed as IEnumerable, readers go through it in declaration order
        /// rather than by index.
        /// </summary>
        public static readonly IEnumerable<IMatchPatternEntryDescriptor> Descriptors =
            new[]
            {
                new MatchPatternEntryDescriptor(
                    PatternEntryType.AlphabetChars, 
                    "alphabetChar", 
                    "(e.g. car, Tree, ABC)",
                    "something",
                    1, 
                    false),

                new MatchPatternEntryDescriptor(
                    PatternEntryType.Digits,
                    "digits",
                    "(e.g. 01, 123, 1000, 5669)", "123",
                    2, 
                    false),

                new MatchPatternEntryDescriptor(
                    PatternEntryType.ExactString, 
                    "exactChar",
                    "(e.g. preview, WIP, new)",
                    "Connecter",
                    3, 
                    true),

                new MatchPatternEntryDescriptor(
                    PatternEntryType.ItemName,
                    "3d file’s name",
                    "(e.g. scene.max)",
                    "3d file’s name",
                    4,
                    false),

                new MatchPatternEntryDescriptor(
                    PatternEntryType.SpecialChars,
                    "specialSymbol",
                    "(e.g. / , ? , - , | , ~ )",
                    "_",
                    5, 
                    false),

                new MatchPatternEntryDescriptor(
                    PatternEntryType.WordChars, 
                    "anyChar",
                    "(just anything)",
                    "s0meth1ng",
                    6,
                    false),
                    
                new MatchPatternEntryDescriptor(
                    PatternEntryType.ItemFolderName, 
                    "3d file folder name",
                    "(e.g. 3dFiles)",
                    "3d file's folder",
                    7, 
                    false),
                    
                new MatchPatternEntryDescriptor(
                    PatternEntryType.ImageFolderName, 
                    "image folder name",
                    "(e.g. previews, images)",
                    "Image file's folder",
                    7, 
                    false),

            };
    }
}
