/*
 * Holds the settings of one items cataloguing run: a mode, flags for whitespace and capitalisation
 * in names, whether folders without items still produce tags, and which extensions count as models
 * or images. The constructor sets every value once.
 */
using Connecter.Components.ImageItemsCatalogger;
using System.Collections.Immutable;

namespace Connecter.Components.ItemsCatalogger
{
    public class ItemsCatalogueOptions
    {
        public ItemsCatalogueMode Mode {get; private set;}

        public bool IgnoreWhitespaceInNames { get; private set; }
       
        public bool UppercaseFirstLetterInTagNames { get; private set; }

        public bool CreateTagsFromFoldersWithoutItems { get; private set; }

        /// <summary>
        /// Extensions here are plain strings, not the FileExtension values that
        /// ImageItemsCatalogueOptions uses. Any matching against file names works on whatever
        /// string form the caller supplied.
        /// </summary>
        public ImmutableArray<string> ModelFileExtensions { get; private set; }
        
        public ImmutableArray<string> ImageFileExtensions { get; private set; }

       
        /// <summary>
        /// Arguments are assigned in order, and nothing is checked or normalised.
        /// </summary>
        public ItemsCatalogueOptions(ItemsCatalogueMode mode, bool ignoreWhitespaceInNames, 
            bool uppercaseFirstLetterinTagNames, bool createTagsFromFoldersWithoutItems,
            ImmutableArray<string> modelExtensions, ImmutableArray<string> imageExtensions)
        {
            this.Mode = mode;

            this.IgnoreWhitespaceInNames = ignoreWhitespaceInNames;
            this.UppercaseFirstLetterInTagNames = uppercaseFirstLetterinTagNames;
            this.CreateTagsFromFoldersWithoutItems = createTagsFromFoldersWithoutItems;

            this.ModelFileExtensions = modelExtensions;
            this.ImageFileExtensions = imageExtensions;
        }
    }
}
