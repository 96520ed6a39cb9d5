/*
 * Serves item records from the main database through Entity Framework, eagerly loading tags and
 * previews, and matches items by ID, by Guid string or by encoded full path. Deleting a
 * repository's items records the local file names of their previews. Once changes are saved, a
 * background task removes those files from the workspace's full-size preview folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using System.Data.Entity;
using System.Threading.Tasks;

namespace Connecter.Personal.DataAccess
{
    [Export(typeof(IItemsDataProvider))]
    [Export(typeof(IReadOnlyItemsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemsDataProvider : MainDatabaseDataProviderBase<ItemEntity>, IItemsDataProvider
    {
        #region Overrides

        /// <summary>
        /// Every query built on this set eager-loads Tags and Previews, so returned items carry
        /// them without further round trips.
        /// </summary>
        protected override IQueryable<ItemEntity> QueryableSet
        {
            get
            {
                return base.QueryableSet.Include(e => e.Tags).Include(e => e.Previews);
            }
        }

        #endregion

        #region IItemsDataProvider Members

        public IEnumerable<ItemEntity> GetAll(ItemLoadOptions options)
        {
            if (options == ItemLoadOptions.None)
                return GetAll();

            // Materializes all stored items, appends unsaved additions and drops items marked
            // deleted, so the list reflects pending changes; the None option goes to the base
            // GetAll instead.
            return QueryableSet.AsEnumerable().Concat(AddedEntities).Where(e => !DeletedEntities.Contains(e)).ToList();
        }

        public IEnumerable<ItemTagLink> GetItemTagLinks()
        {
            return Enumerable.Empty<ItemTagLink>();
        }

        public ItemEntity FindByID(long id, ItemLoadOptions options)
        {
            return FirstOrDefault(e => e.ID == id);
        }

        public ItemEntity FindByGuid(Guid guid, ItemLoadOptions options)
        {
            // The Guid is turned into its string form once, outside the predicate; a stored Guid
            // matches only if it was written in the same format.
            string strGuid = guid.ToString();
            return FirstOrDefault(e => e.Guid == strGuid);
        }

        public ItemEntity FindByPath(FilePath itemPath, ItemLoadOptions options)
        {
            return FirstOrDefault(e => e.FullPathEnc == itemPath.FullPathEnc);
        }

        public IEnumerable<ItemInfo> GetAllItemsInfos()
        {
            // Raw SQL maps the ID and FullPath columns onto ItemInfo by name; it skips
            // QueryableSet, so unsaved changes and related data are not reflected.
            var query = MainDatabaseContext.Database.SqlQuery<ItemInfo>("SELECT ID, FullPath FROM Items");
            return query.ToArray();
        }

        public IEnumerable<ItemEntity> FindItemsByIDs(IEnumerable<long> itemIDs, ItemLoadOptions options)
        {
            return FindItemsByIDs(itemIDs);
        }

        public IEnumerable<ItemEntity> FindItemsByGuids(IEnumerable<Guid> itemGuids, ItemLoadOptions options)
        {
            var guids = itemGuids.Select(g => g.ToString());
            var whereIn = ExpressionsUtils.GetWhereInExpression<ItemEntity, string>((i) => i.Guid, guids);
            return Find(whereIn);
        }

        public IEnumerable<ItemEntity> FindItemsByPaths(IEnumerable<string> itemPaths, ItemLoadOptions options)
        {
            // Input paths are encoded first because the match is against FullPathEnc.
            var paths = itemPaths.Select(p => PathUtil.GetEncodedFilePath(p));
            var whereIn = ExpressionsUtils.GetWhereInExpression<ItemEntity, string>((i) => i.FullPathEnc, paths);
            return Find(whereIn);
        }

        public IEnumerable<ItemEntity> FindItemsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories, ItemLoadOptions options, FilesFilter itemsIncludeFilter = null)
        {
            // The prefix match returns everything below the repository; without subrepositories,
            // only items whose directory equals the repository remain. Example: for repository a,
            // item a/x.jpg stays while a/b/y.jpg is dropped.
            var result = Find(i => i.FullPathEnc.StartsWith(repositoryPath.FullPathEnc));
            if (!includeSubrepositories)
                result = result.Where(i => repositoryPath == i.GetDirectoryPath());

            if (itemsIncludeFilter != null)
                return result.Where(i => itemsIncludeFilter.ContainsFile(i.GetFileName())).ToArray();

            return result.ToArray();
        }

        public void DeleteItemsAndPreviewsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            var affectedPreviews = Connecter.DataAccess.ItemCommandUtils.DeleteItemsFromRepository(this, QueryableSet, repositoryPath, includeSubrepositories);
            // Only previews with a non-empty local file name are kept for deletion from disk; a
            // second call before the save replaces this list rather than extending it.
            mPreviewFileNamesToDelete = affectedPreviews.Where(p => !string.IsNullOrEmpty(p.LocalFileNameEnc)).Select(p => p.LocalFileNameEnc).ToArray();
        }

        public bool ExistsWithPath(FilePath path, bool ignoreCase)
        {
            if (!ignoreCase)
                return Exists(e => e.FullPath == path.FullPath);
            else
                return Exists(e => e.FullPathEnc == path.FullPathEnc);
        }

        public bool HasItemsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            if (includeSubrepositories)
                return Exists(e => e.FullPathEnc.StartsWith(repositoryPath.FullPathEnc));

            // Without subrepositories, the check loads all matching items and filters them in
            // memory before testing for any.
            return (FindItemsFromRepository(repositoryPath, false, ItemLoadOptions.None)).Any();
        }

        #endregion

        #region Private Members

        IEnumerable<string> mPreviewFileNamesToDelete;

        #endregion

        #region Protected Methods

        protected override void OnChangesSaved()
        {
            if (mPreviewFileNamesToDelete != null)
            {
                // The field is cleared before the task starts, so the background work owns this
                // list and a later delete cannot alter it.
                var fileNames = mPreviewFileNamesToDelete;
                mPreviewFileNamesToDelete = null;

                Task.Run(() =>
                {
                    DirectoryPath dirPath = GetWorkspace().FullSizePreviewsDirectoryPath;
                    foreach (string fileName in fileNames)
                    {
                        try
                        {
                            System.IO.File.Delete(dirPath.GetFilePath(fileName).FullPath);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete is logged and the loop continues with the next file.
                            Log.Debug(ex, "Error while deleting preview {0}", fileName);
                        }
                    }
                });
            }
        }

        protected override void OnOperationEnded()
        {
            base.OnOperationEnded();
            // Names not consumed by a save are dropped here, so those preview files stay on disk.
            mPreviewFileNamesToDelete = null;
        }

        private Connecter.Model.Personal.IPersonalWorkspace GetWorkspace()
        {
            return (ObjectContext.Workspace as Connecter.Model.Personal.IPersonalWorkspace);
        }
        
        #endregion
    }
}
