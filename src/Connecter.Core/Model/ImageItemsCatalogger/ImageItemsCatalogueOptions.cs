using Connecter.IO;
using System.Collections.Immutable;

namespace Connecter.Model.ImageItemsCatalogger
{
    /// <summary>Contains settings for catalogue operation.</summary>
    public class ImageItemsCatalogueOptions
    {
        /// <summary>Indicates whether to include repository subfolders.</summary>
        public bool IncludeSubfolders { get; private set; }

        /// <summary>Indicates whether to ignore whitespace in item names.</summary>
        public bool IgnoreWhitespaceInNames { get; private set; }

        /// <summary>Indicates whether to parse keyword as a tag path.</summary>
        public bool ParseKeywordAsTagPath { get; private set; }

        /// <summary>Gets the separator used when parsing keyword as a tag path.</summary>
        public char TagPathSeparator { get; private set; }

        /// <summary>Indicates whether to uppercase the first letter of words in tag names.</summary>
        public bool UppercaseFirstLetterInTagNames { get; private set; }

        /// <summary>Gets file extensions.</summary>
        public ImmutableArray<FileExtension> ImageFileExtensions { get; private set; }

        /// <summary>Initializes instance of <see cref="ImageItemsCatalogueOptions"/> class.</summary>
        /// <param name="includeSubfolders">Indicates whether to create items from files in subfolders.</param>
        /// <param name="parseKeywordAsTagPath">Indicates whether to parse keywords as tag paths.</param>
        /// <param name="ignoreWhitespaceInNames">Indicates whether to ignore whitespace in item names.</param>
        /// <param name="uppercaseFirstLetterinTagNames">Indicates whether to uppercase first letter of words in tag names.</param>
        /// <param name="tagPathSeparator">Tag path separator used when parsing keywords as tag paths.</param>
        /// <param name="imageFileExtensions">Image file extensions.</param>
        public ImageItemsCatalogueOptions(bool includeSubfolders, bool parseKeywordAsTagPath, bool ignoreWhitespaceInNames, 
            bool uppercaseFirstLetterinTagNames, char tagPathSeparator, ImmutableArray<FileExtension> imageFileExtensions)
        {
            // The argument order differs from the property order: parseKeywordAsTagPath comes
            // before ignoreWhitespaceInNames. Four bool parameters sit side by side, so swapping
            // two of them still compiles and gives wrong options; named arguments avoid this. A
            // default ImmutableArray of extensions throws when it is enumerated.
            IncludeSubfolders = includeSubfolders;
            ParseKeywordAsTagPath = parseKeywordAsTagPath;
            IgnoreWhitespaceInNames = ignoreWhitespaceInNames;
            UppercaseFirstLetterInTagNames = uppercaseFirstLetterinTagNames;
            ImageFileExtensions = imageFileExtensions;
            TagPathSeparator = tagPathSeparator;
        }
    }
}
