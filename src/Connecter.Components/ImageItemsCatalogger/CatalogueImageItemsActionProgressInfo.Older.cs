/*
 * Holds five running counters for a cataloguing run and can copy them into a separate snapshot.
 */
namespace Connecter.Components.ImageItemsCatalogger
{
    internal class CatalogueImageItemsActionProgressInfo
        : IImageItemsCataloggerProgressInfo
    {
        public int ProcessedDirectoriesCount { get; set; }

        public int ProcessedFilesCount { get; set; }

        public int AddedFilesCount { get; set; }

        public int AddedTagsCount { get; set; }

        public int TagsWithAddedFilesCount { get; set; }

        /// <summary>
        /// Copies all five counters into a new instance; since they are ints, later changes to
        /// either object leave the other's values unchanged.
        /// </summary>
        public CatalogueImageItemsActionProgressInfo Clone()
        {
            return new CatalogueImageItemsActionProgressInfo
            {
                ProcessedDirectoriesCount = ProcessedDirectoriesCount,
                ProcessedFilesCount = ProcessedFilesCount,
                AddedFilesCount = AddedFilesCount,
                TagsWithAddedFilesCount = TagsWithAddedFilesCount,
                AddedTagsCount = AddedTagsCount
            };
        }
    }
}
