using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Model
{
    /// <summary>
    /// Builds items, tags and previews from stored entities or file info; the preview getters read
    /// only the in-memory cache.
    /// </summary>
    public interface IItemsFactory
    {
        /// <summary>
        ///     Try to get a CustomImagePreview with the given guid from the memory cache; null if not found in memory cache.
        /// </summary>
        /// <returns>The preview from memory cache.</returns>
        CustomImagePreview GetCachedPreviewWithGuid( Guid guid );

        /// <summary>
        ///     Get all the cached CustomImagePreviews that are for the specified repository path; empty if there are none -
        ///     note that
        ///     in previous versions of csn, custom previews were associated with repositories; now they are associated with a
        ///     filepath.
        /// </summary>
        /// <returns>An enumerable containing all the CustomImagePreviews for the repository path.</returns>
        IEnumerable<CustomImagePreview> GetCachedPreviews( FilePath filePath );

        /// <summary>
        ///     Get all the cached CustomImagePreviews that are for any repository (paths) within the specified directory path;
        ///     empty if
        ///     there are none.
        /// </summary>
        /// <returns>An enumerable containing all the CustomImagePreviews for the directory.</returns>
        IEnumerable<CustomImagePreview> GetCachedPreviewsFromDirectory( DirectoryPath directoryPath, bool includeSubrepositories );

        /// <summary>
        ///     Make (or use memory-cached copies of) CustomImagePreview objects for the given CustomImagePreviewParameter objects.
        /// </summary>
        CustomImagePreview CreatePreview( PreviewEntity entity );

        /// <summary>
        /// Batch form of CreatePreview; the result is an immutable array, so callers cannot change
        /// it.
        /// </summary>
        ImmutableArray<CustomImagePreview> CreatePreviews( IEnumerable<PreviewEntity> previewEntities );

        /// <summary>
        ///     Returns the BaseItem created for any given filePath, also loading relationships if any
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        BaseItem GetItemFor( FilePath filePath );

        /// <summary>
        ///     Returns the BaseItem created for any given fileInfo, also loading relationships if any
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        BaseItem GetItemFor( IFileInfo fileInfo );

        /// <summary>
        ///     Retrieves non catalogued items based on file info
        /// </summary>
        /// <param name="fileInfos"></param>
        /// <returns></returns>
        IEnumerable<BaseItem> CreateNonCataloguedItemsFromFileInfos( IEnumerable<IFileInfo> fileInfos );

        /// <summary>
        /// Single-entity creation inside the caller's transaction.
        /// </summary>
        BaseItem CreateItemFromEntity( ITransaction transaction, ItemEntity entity );
        
        /// <summary>
        /// Uses the given data to create new item in memory-only
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="entities"></param>
        /// <param name="itamTagLinks">Item->Tag links, can be null.</param>
        /// <param name="loadAvailablePreviews"></param>
        /// <param name="performFSChecks"></param>
        /// <returns></returns>
        IEnumerable<BaseItem> CreateItemsFromEntities( ITransaction transaction, IEnumerable<ItemEntity> entities, IEnumerable<ItemTagLink> itamTagLinks, bool loadAvailablePreviews, bool performFSChecks );
    }
}
