/*
 * Serves preview records for items from the main database and coordinates a per-operation
 * ItemPreviewsHelper with the provider's save lifecycle. The helper is created on first use,
 * receives the add, clone and delete calls, and is then told when changes are being saved, have
 * been saved or have failed. Once an operation ends the helper is dropped, so the next operation
 * starts with a new one. Only previews whose Item is loaded are returned, because the query set
 * always includes it.
 */
namespace Connecter.Personal.DataAccess
{
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Personal;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// A single instance is shared by every importer of either interface, so any per-operation
    /// state must be cleared in OnOperationEnded.
    /// </summary>
    [Export(typeof(IItemPreviewsDataProvider))]
    [Export(typeof(IReadOnlyItemPreviewsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemPreviewsDataProvider : MainDatabaseDataProviderBase<PreviewEntity>, IItemPreviewsDataProvider, IItemPreviewsDataProviderHelperAdapter
    {
        /// <summary>
        /// Holds the helper only for the current operation; the save hooks check it for null so
        /// that no helper is created just to be notified.
        /// </summary>
        private ItemPreviewsHelper mHelper;

        private ItemPreviewsHelper Helper
        {
            get
            {
                // The full-size previews directory is read from the workspace once per operation,
                // when the helper is first needed.
                if (mHelper == null)
                    mHelper = new ItemPreviewsHelper(this, GetWorkspace().FullSizePreviewsDirectoryPath.FullPath);

                return mHelper;
            }
        }

        /// <summary>
        /// Lazy loading is turned off in the context, so without this Include the Item navigation
        /// on returned previews would stay unloaded.
        /// </summary>
        protected override System.Linq.IQueryable<PreviewEntity> QueryableSet
        {
            get
            {
                // Include Item to be able to retrieve the image path
                return base.QueryableSet.Include("Item");
            }
        }

        public bool ExistsWithID(long id)
        {
            var result = this.QueryableSet.Any(p => p.ID == id);
            // Skips the deleted-entities check when the row is not in the query set at all.
            if (result == false)
                return false;

            // A preview can still be in the query set after being marked for deletion in this
            // provider, so it only counts as existing if it is not in DeletedEntities.
            return !this.DeletedEntities.Any(e => e.ID == id);
        }

        public bool HasPreviewsForItem(long itemID)
        {
            return ItemsQueryUtils.HasPreviews(this.MainDatabaseContext, itemID);
        }

        public PreviewEntity GetByGuid(Guid guid)
        {
            // The Guid is compared by its string form, so the stored text must match
            // Guid.ToString() exactly, for example lowercase with hyphens.
            return FirstOrDefault(p => p.StringGuid == guid.ToString());
        }

        public PreviewEntity FindMainImagePreview(long itemID)
        {
            // IDs below 1 return null without running a query.
            if (itemID < 1)
                return null;

            // The main image is the preview with Index 0 for the item.
            return FirstOrDefault(p => (p.Item.ID == itemID) && (p.Index == 0));
        }

        public IEnumerable<PreviewEntity> FindImagePreviews(long itemID)
        {
            // The results are ordered by Index and materialised into a list before returning.
            return Find(p => p.Item.ID == itemID).OrderBy(p => p.Index).ToList();
        }

        public IEnumerable<PreviewEntity> FindImagePreviewsWithPath(Connecter.IO.FilePath filePath)
        {
            return this.Find(p => p.OriginalFullPathEnc == filePath.FullPathEnc);
        }

        public IEnumerable<PreviewEntity> FindImagePreviewsFromRepository(Connecter.IO.DirectoryPath repositoryPath)
        {
            // This is a prefix match on the encoded path, so every preview whose original path
            // begins with the repository path is returned.
            return Find(p => p.OriginalFullPathEnc.StartsWith(repositoryPath.FullPathEnc));
        }

        public PreviewEntity ClonePreview(PreviewEntity preview)
        {
            return Helper.ClonePreviewForItem(preview);
        }

        public PreviewEntity Add(PreviewData previewData, ImageStorageMode storageMode)
        {
            return Helper.Add(previewData, storageMode);
        }

        public IEnumerable<PreviewEntity> Add(IEnumerable<PreviewData> previews, ImageStorageMode storageMode)
        {
            // ToArray runs every Add straight away; a lazy Select would only add the previews when
            // the caller enumerated the result.
            return previews.Select(p => this.Helper.Add(p, storageMode)).ToArray();
        }

        protected override void OnDeletingEntity(PreviewEntity entity)
        {
            // Lets the helper react to each preview being deleted through this provider.
            this.Helper.OnDeleted(entity);
        }

        protected override void OnSavingChanges()
        {
            base.OnSavingChanges();

            // Pending preview images are transferred before the base save continues, and only when
            // this operation has used the helper.
            if (this.mHelper != null)
                this.mHelper.TransferImagePreviews();
        }

        protected override void OnChangesSaved()
        {
            base.OnChangesSaved();

            if (this.mHelper != null)
                this.mHelper.OnChangesSaved();
        }

        protected override void OnSavingChangesFailed()
        {
            base.OnSavingChangesFailed();

            if (this.mHelper != null)
                this.mHelper.OnSavingChangesFailed();
        }

        protected override void OnOperationEnded()
        {
            base.OnOperationEnded();

            // Clear our per operation data
            this.mHelper = null;
        }

        private IPersonalWorkspace GetWorkspace()
        {
            return (IPersonalWorkspace)ObjectContext.Workspace;
        }
    }
}
