/*
 * Keeps five settable counters describing cataloguing progress: processed directories and files,
 * added files, added tags, and tags that received files.
 */
using System.Collections.Immutable;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.ImageItemsCatalogger
{
    class CatalogueImageItemsActionProgressInfo : IImageItemsCataloggerProgressInfo
    {
        public int ProcessedDirectoriesCount { get; set; }
        public int ProcessedFilesCount { get; set; }
        public int AddedFilesCount { get; set; }
        public int AddedTagsCount { get; set; }
        public int TagsWithAddedFilesCount { get; set; }

        /// <summary>
        /// Returns a field-by-field copy; the ints are copied by value, so a snapshot taken here
        /// stays fixed while this instance keeps counting.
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
