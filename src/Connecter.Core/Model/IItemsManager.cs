/*
 * Central item operations, grouped by region: lookups by path, ID or Guid, cataloguing, file
 * system moves and deletes, stars and hiding, descriptions, tags and refreshing file info.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System;
using sybelio.IO;

namespace Connecter.Model
{
    public interface IItemsManager
    {
        #region Getting item info

        Task<ItemPathInfo> GetItemPathInfoAsync(FilePath filePath);
        Task<IBaseItem> GetItemByIDAsync(long id);
        Task<IBaseItem> GetItemByGuidAsync(Guid guid);

        /// <summary>
        /// Synchronous lookups by path or IFileInfo, unlike the async lookups by ID and Guid above.
        /// </summary>
        IBaseItem GetItemFor(FilePath filePath);
        IBaseItem GetItemFor(IFileInfo fileInfo);

        #endregion

        #region Cataloguing

        Task CatalogueItemAsync(IBaseItem item);
        Task LoadCataloguedItemsAsync();

        /// <summary>
        /// Results are delivered through handler calls, each with a collection of items, instead of
        /// as a return value; cancelation is the only token among the cataloguing calls.
        /// </summary>
        Task EnumerateItemsFromRepositoryAsync(DirectoryPath repositoryPath, RepositoryEnumerationOptions options, CancellationToken cancelation, Action<IEnumerable<IBaseItem>> handler);

        Task UncatalogueItemsAsync(IEnumerable<IBaseItem> items);
        /// <summary>
        /// Relocate and merge share a signature: the item plus its new path.
        /// </summary>
        Task RelocateItemAsync(IBaseItem item, FilePath newItemPath);
        Task MergeItemsAsync(IBaseItem item, FilePath newItemPath);
        Task RateItemAsync(IBaseItem item, ItemRating rating);

        #endregion

        #region File system operations

        Task RenameItemInFSAsync(IBaseItem item, FileName newName);
        /// <summary>
        /// Move and copy return an ItemResult and each takes its own options type.
        /// </summary>
        Task<ItemResult> MoveItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, MoveItemToRepositoryOptions options);
        Task<ItemResult> CopyItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, CopyItemToRepositoryOptions options);

        /// <summary>
        /// moveToRecycleBin is a plain flag passed with the item to delete from the file system.
        /// </summary>
        Task DeleteItemFromFSAsync(IBaseItem item, bool moveToRecycleBin);

        Task UncatalogueAllMissingItemsAsync();

        #endregion

        #region Stars & Hidden

        /// <summary>
        /// The star and hide calls each take a batch of items and return one collection of
        /// ItemCommandResult per call.
        /// </summary>
        Task<IEnumerable<ItemCommandResult>> StarItemsAsync(IEnumerable<IBaseItem> items);
        Task<IEnumerable<ItemCommandResult>> UnstarItemsAsync(IEnumerable<IBaseItem> items);
        Task<IEnumerable<ItemCommandResult>> HideItemsAsync(IEnumerable<IBaseItem> items);
        Task<IEnumerable<ItemCommandResult>> UnhideItemsAsync(IEnumerable<IBaseItem> items);

        #endregion

        #region Descriptions

        Task SetItemDescriptionAsync(IBaseItem item, string description);

        #endregion

        #region Tags

        /// <summary>
        /// Tagging returns a TagItemsResult, while both untag calls return nothing.
        /// </summary>
        Task<TagItemsResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag);
        Task UntagItemFromAllTagsAsync(IBaseItem item);
        Task UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag);

        #endregion

        #region File system info

        /// <summary>
        /// Both updates take a cancellation token, as only EnumerateItemsFromRepositoryAsync does
        /// among the other members.
        /// </summary>
        Task UpdateFileFormatDataAsync(IBaseItem item, CancellationToken cancellation);
        Task UpdateFileDescriptionAsync(IBaseItem item, CancellationToken cancellation);
        
        #endregion
    }
}
