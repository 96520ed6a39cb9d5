/*
 * Holds one shared instance of each name extractor, so every caller reuses the same object.
 */
namespace Connecter.ViewModels.Gallery
{
    class ItemNameExtractors
    {
        public static readonly ItemNameWithSuffixesExtrator WithSuffixesExtrator = new ItemNameWithSuffixesExtrator();

        public static readonly ItemNameWithoutSuffixesExtrator WithoutSuffixesExtractor = new ItemNameWithoutSuffixesExtrator();
    }
}
