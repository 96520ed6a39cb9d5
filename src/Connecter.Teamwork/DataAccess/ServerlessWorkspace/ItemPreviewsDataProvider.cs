/*
 * Stores preview entities for serverless team workspaces through CommonDataProviderBase over the
 * items-and-tags repositories resource, loading each preview's Item with it. Queries are answered
 * here directly, while adding, cloning and deletion work goes to a lazily built ItemPreviewsHelper
 * tied to the workspace's full-size previews folder. The save overrides pass each stage to that
 * helper only if it exists. Disposing the context drops the helper, so the next use builds a fresh
 * one.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using Connecter.DataAccess;
    using Connecter.DataAccess.Items;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IItemPreviewsDataProvider))]
    [Export(typeof(IReadOnlyItemPreviewsDataProvider))]
    internal class ItemPreviewsDataProvider : CommonDataProviderBase<PreviewEntity>, IItemPreviewsDataProvider, IItemPreviewsDataProviderHelperAdapter
    {
        #region Private members

        /// <summary>
        /// Created on first access through Helper and cleared in OnDisposingContext. While null, no
        /// add, clone or delete has gone through it since the last context disposal.
        /// </summary>
        ItemPreviewsHelper mHelper;

        private ItemPreviewsHelper Helper
        {
            get
            {
                // Built on first use, reading the workspace's full-size previews folder path at
                // that moment; the helper receives this provider as its adapter.
                if (mHelper == null)
                    mHelper = new ItemPreviewsHelper(this, GetWorkspace().FullSizePreviewsDirectoryPath.FullPath);

                return mHelper;
            }
        }

        #endregion

        public ItemPreviewsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }

        #region Overriden properties

        protected override IQueryable<PreviewEntity> QueryableSet
        {
            get
            {
                // Eager-loads each preview's Item, so every query built on this set returns
                // previews with their item attached.
                return base.QueryableSet.Include(p => p.Item);
            }
        }

        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.ItemPreviews;
            }
        }

        #endregion

        #region IItemPreviewsDataProvider members

        public bool ExistsWithID(long id)
        {
            // A preview still in the query but already in DeletedEntities counts as absent, so a
            // pending delete hides it before changes are saved.
            if (!QueryableSet.Any(p => p.ID == id))
                return false;

            return !DeletedEntities.Any(e => e.ID == id);
        }

        public bool HasPreviewsForItem(long itemID)
        {
            return 
                ItemsQueryUtils.HasPreviews(DatabaseContext, itemID);
        }

        public PreviewEntity GetByGuid(Guid guid)
        {
            string guidString = guid.ToString();
            return FirstOrDefault(p => p.StringGuid == guidString);
        }

        public PreviewEntity FindMainImagePreview(long itemID)
        {
            // IDs below 1 return null without querying. The main image is the preview with Index
            // 0; for example, of previews indexed 0, 1 and 2 for item 5, the one at 0 is returned.
            if (itemID < 1)
                return null;

            return 
                QueryableSet.FirstOrDefault 
                (p => p.Item.ID == itemID && p.Index == 0);
        }


        public IEnumerable<PreviewEntity> FindImagePreviews(long itemID)
        {
            // ToList runs the query immediately and returns previews sorted by ascending Index;
            // for example, stored order 2, 0, 1 comes back as 0, 1, 2.
            return
                Find(p => p.Item.ID == itemID)
                .OrderBy(p => p.Index)
                .ToList();
        }

        public IEnumerable<PreviewEntity> FindImagePreviewsWithPath(FilePath filePath)
        {
            // Compares encoded full paths, so the preview must have been stored with the same
            // encoding as the given FilePath.
            return
                Find(p => p.OriginalFullPathEnc == filePath.FullPathEnc);
        }

        public IEnumerable<PreviewEntity> FindImagePreviewsFromRepository(DirectoryPath repositoryPath)
        {
            // Matches by prefix of the encoded original path, returning previews whose source file
            // lies under the repository directory.
            return
                Find(p => p.OriginalFullPathEnc.StartsWith(repositoryPath.FullPathEnc));
        }

        public PreviewEntity ClonePreview(PreviewEntity preview)
        {
            return
                Helper.ClonePreviewForItem(preview);
        }


        public PreviewEntity Add(PreviewData previewData, ImageStorageMode storageMode)
        {
            return
                Helper
                .Add(previewData, storageMode);
        }

        public IEnumerable<PreviewEntity> Add(IEnumerable<PreviewData> previews, ImageStorageMode storageMode)
        {
            // ToArray forces each Add now, so every preview goes to the helper exactly once,
            // however often the result is enumerated.
            return
                previews
                .Select(p => Helper.Add(p, storageMode))
                .ToArray();
        }

        #endregion

        #region Overriden methods

        protected override void OnDeletingEntities(IEnumerable<PreviewEntity> entities)
        {
            // Each deleted entity is passed to the helper after the base handling; this creates
            // the helper if none exists yet.
            base.OnDeletingEntities(entities);

            foreach (var entity in entities)
                Helper.OnDeleted(entity);
        }

        protected override void OnSavingChanges()
        {
            base.OnSavingChanges();

            // A null helper means no add, clone or delete went through it, so this step is skipped
            // rather than building a helper just to transfer nothing.
            if (mHelper != null)
                mHelper.TransferImagePreviews();
   }

        protected override void OnChangesSaved()
        {
            base.OnChangesSaved();

            // Same guard as above: only an existing helper is told the save succeeded.
            if(mHelper != null)
                mHelper.OnChangesSaved();
        }

        protected override void OnSavingChangesFailed()
        {
            base.OnSavingChangesFailed();

            // Only an existing helper is told the save failed.
            if(mHelper != null)
                mHelper.OnSavingChangesFailed();
        }

        protected override void OnDisposingContext()
        {
            base.OnDisposingContext();
            // Dropped together with the context, so the next access creates a new helper and reads
            // the workspace path again.
            mHelper = null;
        }

        private IServerlessTeamworkWorkspace GetWorkspace()
        {
            // Assumes the team workspace is serverless; a workspace without
            // IServerlessTeamworkWorkspace makes this cast throw InvalidCastException.
            return (IServerlessTeamworkWorkspace)TeamworkAccessData.Workspace;
        }
        #endregion
    }
}
