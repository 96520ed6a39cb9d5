/*
 * Holds the settings that shape one image cataloguing run: whether subfolders are scanned, flags
 * for whitespace and capitalisation in names, an optional tag path separator, the extensions that
 * count as images and the tags to ignore. The constructor sets every value once.
 */
using Connecter.IO;
using System.Collections.Immutable;

namespace Connecter.Components.ImageItemsCatalogger
{
    public class ImageItemsCatalogueOptions
    {
        public bool IncludeSubfolders { get; private set; }

        public bool IgnoreWhitespaceInNames { get; private set; }

        /// <summary>
        /// Nullable, so null stands for no separator character at all.
        /// </summary>
        public char? TagPathSeparator { get; private set; }

        public bool UppercaseFirstLetterInTagNames { get; private set; }

        public ImmutableArray<FileExtension> ImageFileExtensions { get; private set; }

        public ImmutableArray<string> IgnoredTags { get; private set; }

        /// <summary>
        /// The uppercase flag is the third parameter and the separator the fourth, so argument
        /// order differs from property order. Values are stored without checks.
        /// </summary>
        public ImageItemsCatalogueOptions(bool includeSubfolders, bool ignoreWhitespaceInNames,
            bool uppercaseFirstLetterinTagNames, char? tagPathSeparator, 
            ImmutableArray<FileExtension> imageFileExtensions, ImmutableArray<string> ignoredTags)
        {
            this.IncludeSubfolders = includeSubfolders;

            this.IgnoreWhitespaceInNames = ignoreWhitespaceInNames;
            this.UppercaseFirstLetterInTagNames = uppercaseFirstLetterinTagNames;
            
            this.ImageFileExtensions = imageFileExtensions;
            this.TagPathSeparator = tagPathSeparator;

            this.IgnoredTags = ignoredTags;
        }
    }
}
