/*
 * Declares read-only lookups of catalogued item entities by numeric ID, Guid or file path, either
 * one at a time or in batches. It also covers whole-store reads, item-to-tag links and queries
 * scoped to a repository folder. Entity lookups take an ItemLoadOptions value, either None or
 * SkipTags.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using sybelio.IO;

namespace Connecter.DataAccess
{
    public interface IReadOnlyItemsDataProvider : IReadOnlyDataProvider
    {
        ItemEntity FindByID(long id, ItemLoadOptions options);
        ItemEntity FindByGuid(Guid guid, ItemLoadOptions options);
        ItemEntity FindByPath(FilePath itemPath, ItemLoadOptions options);
        IEnumerable<ItemInfo> GetAllItemsInfos();
        IEnumerable<ItemEntity> GetAll(ItemLoadOptions options);
        IEnumerable<ItemTagLink> GetItemTagLinks();
        IEnumerable<ItemEntity> FindItemsByIDs(IEnumerable<long> itemIDs, ItemLoadOptions options);
        IEnumerable<ItemEntity> FindItemsByGuids(IEnumerable<Guid> itemGuids, ItemLoadOptions options);
        /// <summary>
        /// Paths arrive here as plain strings, while the single lookup FindByPath takes a FilePath.
        /// </summary>
        IEnumerable<ItemEntity> FindItemsByPaths(IEnumerable<string> itemPaths, ItemLoadOptions options);
        IEnumerable<ItemEntity> FindItemsFromRepository(DirectoryPath repositoryPath, bool includeSubfolders, ItemLoadOptions options, FilesFilter itemsIncludeFilter = null);
        bool ExistsWithPath(FilePath itemPath, bool ignoreCase = true);
        bool HasItemsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories);
    }
}
