namespace Connecter.Model.ImageItemsCatalogger
{
    // internal types are restricted to namespaces in the same assembly
    internal class CatalogueImageItemsActionProgressInfo : IImageItemsCataloggerProgressInfo
    {
        /// <summary>
        /// Counters only grow during one run and start at zero for each new action.
        /// </summary>
        public int ProcessedDirectoriesCount { get; set; }

        public int ProcessedFilesCount { get; set; }

        public int AddedFilesCount { get; set; }

        public int AddedTagsCount { get; set; }

        public int TagsWithAddedFilesCount { get; set; }

        // we use this clone method to overcome the problem of Progress<T>'s asynchronous callback invokation.
        public CatalogueImageItemsActionProgressInfo Clone()
        {
            // A snapshot copy, since Progress<T> runs its handler later, after the action may have
            // kept incrementing the counters; reporting the live object would show later values.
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
