using System.Collections.Immutable;

namespace Connecter.Model.ItemsCatalogger
{
    /// <summary>Contains settings for catalogue operation.</summary>
    public class ItemsCatalogueOptions
    {
        /// <summary>Gets value indicating mode how items are catalogged from repository folders and subfolders.</summary>
        public ItemsCatalogueMode Mode { get; private set; }

        /// <summary>Indicates whether to ignore whitespace in item names.</summary>
        public bool IgnoreWhitespaceInNames { get; private set; }

        /// <summary>Indicates whether to uppercase the first letter of words in tag names.</summary>
        public bool UppercaseFirstLetterInTagNames { get; private set; }

        /// <summary>Indicates whether to create tags from folders that don't directly contain any item.</summary>
        public bool CreateTagsFromFoldersWithoutItems { get; private set; }

        /// <summary>Gets model file extensions.</summary>
        public ImmutableArray<string> ModelFileExtensions { get; private set; }

        /// <summary>Gets image file extensions.</summary>
        public ImmutableArray<string> ImageFileExtensions { get; private set; }

        /// <summary>Initializes instance of <see cref="ItemsCatalogueOptions"/> class.</summary>
        /// <param name="mode">Catalogue mode.</param>
        /// <param name="ignoreWhitespaceInNames">Indicates whether to ignore whitespace in item names.</param>
        /// <param name="uppercaseFirstLetterinTagNames">Indicates whether to uppercase first letter of words in tag names.</param>
        /// <param name="createTagsFromFoldersWithoutItems">Indicates whether to create tags from folders that don't directly contain any item.</param>
        /// <param name="modelExtensions">Model extensions that are recognized as model extensions.</param>
        /// <param name="imageExtensions">Image file extensions recognized as image extensions.</param>
        public ItemsCatalogueOptions(ItemsCatalogueMode mode, bool ignoreWhitespaceInNames, bool uppercaseFirstLetterinTagNames, 
            bool createTagsFromFoldersWithoutItems, ImmutableArray<string> modelExtensions, ImmutableArray<string> imageExtensions)
        {
            // Extensions here are plain strings, unlike the FileExtension values used by the image
            // catalogue options. A default ImmutableArray throws when it is enumerated. The three
            // adjacent bools can be swapped silently by positional callers.
            Mode = mode;
            IgnoreWhitespaceInNames = ignoreWhitespaceInNames;
            UppercaseFirstLetterInTagNames = uppercaseFirstLetterinTagNames;
            CreateTagsFromFoldersWithoutItems = createTagsFromFoldersWithoutItems;
            ModelFileExtensions = modelExtensions;
            ImageFileExtensions = imageExtensions;
        }
    }
}
