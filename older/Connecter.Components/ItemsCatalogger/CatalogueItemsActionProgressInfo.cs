/*
 * Mutable set of counters describing how far a cataloguing run has got, exposed through
 * IItemsCataloggerProgressInfo.
 */
namespace Connecter.Model.ItemsCatalogger
{
    internal sealed class CatalogueItemsActionProgressInfo : IItemsCataloggerProgressInfo
    {
        public int ProcessedDirectoriesCount { get; set; }

        public int ProcessedFilesCount { get; set; }

        public int AddedFilesCount { get; set; }

        public int TagsWithAddedFilesCount { get; set; }

        public int AddedCategoriesCount { get; set; }

        /// <summary>
        /// Returns a separate instance holding the same five counts, so a snapshot can be handed
        /// out while the original keeps being updated.
        /// </summary>
        public CatalogueItemsActionProgressInfo Clone()
        {
            return new CatalogueItemsActionProgressInfo
            {
                ProcessedDirectoriesCount = ProcessedDirectoriesCount,
                ProcessedFilesCount = ProcessedFilesCount,
                AddedFilesCount = AddedFilesCount,
                TagsWithAddedFilesCount = TagsWithAddedFilesCount,
                AddedCategoriesCount = AddedCategoriesCount,
            };
        }
    }
}
