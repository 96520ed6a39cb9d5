/*
 * Tracks preview entities for items and, for previews whose image is kept in the workspace, writes
 * the full-size image bytes as FullSizePreviewImage rows when changes are saved. Add creates the
 * entity, and the OnAddingEntity hook creates a pending PreviewStorageData entry for it. Add then
 * fills that entry with any supplied bytes, hash or alternative source file. During save,
 * OnSavingChanges turns pending entries that have a local file name into image rows, reading bytes
 * from disk and hashing them when they are missing. The pending list lives in CommandData and is
 * cleared after the save succeeds or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.Composition;

using Connecter.IO;
using Connecter.Cryptography;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    /// <summary>
    /// Implements a DAO for getting, saving and deleting image preview metadata.
    /// </summary>
    [Export(typeof(IReadOnlyItemPreviewsDataProvider))]
    [Export(typeof(IItemPreviewsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemPreviewsDataProvider : CommonDataProviderBase<PreviewEntity>, IItemPreviewsDataProvider, IReadOnlyItemPreviewsDataProvider
    {
        #region Private data types

        /// <summary>
        /// Pending state for one added preview until save. An empty ImageHash means the hash is
        /// computed at save time, and null ImageBytes means the bytes are read from SourceFilePath.
        /// IsStored stops a second image row from being added if OnSavingChanges runs again before
        /// the list is cleared.
        /// </summary>
        private class PreviewStorageData
        {
            public PreviewEntity Preview { get; private set; }

            public FilePath SourceFilePath { get; set; }

            public MD5Hash ImageHash { get; set; }

            public byte[] ImageBytes { get; set; }

            public bool IsStored { get; set; }

            public PreviewStorageData(PreviewEntity preview, MD5Hash imageHash, FilePath sourceFilePath)
            {
                this.Preview = preview;
                this.ImageHash = imageHash;
                this.SourceFilePath = sourceFilePath;
            }
        }

        private class CommandData
        {
            private readonly System.Collections.Generic.List<PreviewStorageData> mAddedPreviewDataList;

            public System.Collections.Generic.IEnumerable<PreviewStorageData> AddedPreviewDataList => this.mAddedPreviewDataList;

            public CommandData()
            {
                this.mAddedPreviewDataList = new System.Collections.Generic.List<PreviewStorageData>();
            }

            public void RegisterPreviewAdded(PreviewEntity preview)
            {
                // The hash starts empty and the source is the preview's own path; Add may replace
                // both right after this entry is registered.
                PreviewStorageData data = new PreviewStorageData(preview, MD5Hash.Emtpy, preview.GetFilePath());
                this.mAddedPreviewDataList.Add(data);
            }

            public void Clear()
            {
                this.mAddedPreviewDataList.Clear();
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Created on first use through CmdData; the save hooks read this field directly, so a
        /// provider with no additions never allocates it.
        /// </summary>
        private CommandData mCommandData;

        #endregion

        #region Private properties

        private CommandData CmdData
        {
            get
            {
                if (this.mCommandData == null)
                {
                    this.mCommandData = new CommandData();
                }
                return this.mCommandData;
            }
        }

        #endregion

        #region Overriden properties

        /// <summary>
        /// Loads each preview's Item along with it.
        /// </summary>
        protected override IQueryable<PreviewEntity> QueryableSet => base.QueryableSet.Include(p => p.Item);

        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.ItemPreviews;
            }
        }

        #endregion

        public ItemPreviewsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }

        public bool ExistsWithID(long id)
        {
            bool exists = this.QueryableSet.Any(p => p.ID == id);
            if (!exists)
            {
                return false;
            }
            // Need to check that the entity is not scheduled for removal
            bool isDeleted = this.DeletedEntities.Any((PreviewEntity e) => e.ID == id);
            return !isDeleted;
        }

        public bool HasPreviewsForItem(long itemID)
        {
            return Connecter.DataAccess.ItemsQueryUtils.HasPreviews(this.DatabaseContext, itemID);
        }

        public PreviewEntity GetByGuid(Guid guid)
        {
            return this.FirstOrDefault((PreviewEntity p) => p.Guid == guid);
        }

        public PreviewEntity FindMainImagePreview(long itemID)
        {
            // Non-positive IDs return null without querying; the preview at index 0 is the one
            // treated as the main image.
            if (itemID <= 0)
            {
                return null;
            }

            return this.FirstOrDefault((PreviewEntity p) => ((p.Item.ID == itemID) && (p.Index == 0)));
        }

        public System.Collections.Generic.IEnumerable<PreviewEntity> FindImagePreviews(long itemID)
        {
            // Materialized with ToList, so callers get a fixed list already ordered by Index.
            System.Collections.Generic.IEnumerable<PreviewEntity> previews =
                this.Find((PreviewEntity p) => (p.Item.ID == itemID)).OrderBy(p => p.Index).ToList();

            return previews;
        }

        public System.Collections.Generic.IEnumerable<PreviewEntity> FindImagePreviewsWithPath(FilePath filePath)
        {
            return this.Find((PreviewEntity p) => (p.OriginalFullPathEnc == filePath.FullPathEnc));
        }

        public System.Collections.Generic.IEnumerable<PreviewEntity> FindImagePreviewsFromRepository(DirectoryPath repositoryPath)
        {
            // Matches by prefix of the encoded full path.
            return this.Find((PreviewEntity p) => p.OriginalFullPathEnc.StartsWith(repositoryPath.FullPathEnc));
        }

        public PreviewEntity ClonePreview(PreviewEntity preview)
        {
            // A preview whose image is kept in the workspace is cloned with its own stored copy;
            // otherwise the clone only links to the file.
            ImageStorageMode causeStorageMode = preview.IsImageStoredInWorkspace()
                ? ImageStorageMode.StoreFullSizePreview
                : ImageStorageMode.LinkOnly;

            // Get the preview image data
            FullSizePreviewStorageData imageDataWrapper = null;
            if (causeStorageMode == ImageStorageMode.StoreFullSizePreview)
            {
                FullSizePreviewImage imageData = this.DatabaseContext.Set<FullSizePreviewImage>().FirstOrDefault(i => (i.Preview.ID == preview.ID));
                // If no image row exists, the wrapper stays null, and at save time the bytes are
                // read from the preview's file path instead.
                if (imageData != null)
                {
                    imageDataWrapper = new FullSizePreviewStorageData(imageData.ImageData, MD5Hash.FromString(imageData.ImageHash));
                }
            }

            PreviewData data = new PreviewData(preview.GetFilePath(), preview.Width, preview.Height, imageDataWrapper);
            PreviewEntity clonedPreview = this.Add(data, causeStorageMode);
            // Add does not set Index, so it is copied here to keep the clone in the same position;
            // for example, index 0 stays the main image.
            clonedPreview.Index = preview.Index;
            return clonedPreview;
        }

        public PreviewEntity Add(PreviewData previewData, ImageStorageMode storageMode)
        {
            Guid previewGuid = GuidGenerator.NewGuid();
            PreviewEntity preview = new PreviewEntity(previewGuid, previewData.PreviewPath, previewData.Width, previewData.Height);

            // The base Add is expected to raise OnAddingEntity, which registers the
            // PreviewStorageData entry that is then found by reference below.
            this.Add(preview);

            PreviewStorageData previewStorageData = this.CmdData.AddedPreviewDataList.FirstOrDefault(d => ReferenceEquals(d.Preview, preview));
            if (storageMode == ImageStorageMode.StoreFullSizePreview)
            {
                // StorePreviewImagesInDb only picks previews with a non-empty LocalFileNameEnc for
                // an image row. LinkOnly leaves this unset, so any supplied bytes stay in the
                // pending entry but are never written.
                preview.LocalFileNameEnc = GuidGenerator.NewStringGuid(false);
            }
            if (previewData.FullSizePreviewStorageData != null)
            {
                previewStorageData.ImageHash = previewData.FullSizePreviewStorageData.ImageHash;
                previewStorageData.ImageBytes = previewData.FullSizePreviewStorageData.ImageBytes;
            }
            // An alternative file replaces the preview path as the source that is read at save
            // time when no bytes were supplied.
            if (!previewData.AlternativeImageFilePath.IsNullOrEmpty())
            {
                previewStorageData.SourceFilePath = previewData.AlternativeImageFilePath;
            }

            return preview;
        }

        public System.Collections.Generic.IEnumerable<PreviewEntity> Add(System.Collections.Generic.IEnumerable<PreviewData> previews, ImageStorageMode storageMode)
        {
            // ToArray runs Add for every item immediately rather than on enumeration.
            return previews.Select(p => this.Add(p, storageMode)).ToArray();
        }

        protected override void OnAddingEntity(PreviewEntity entity)
        {
            base.OnAddingEntity(entity);

            this.CmdData.RegisterPreviewAdded(entity);
        }

        protected override void OnSavingChanges()
        {
            // Uses the field rather than CmdData, so nothing is created when no preview was added.
            if ((this.mCommandData != null) && (this.mCommandData.AddedPreviewDataList.IsNotEmpty()))
            {
                this.StorePreviewImagesInDb(this.mCommandData.AddedPreviewDataList);
            }
        }

        protected override void OnChangesSaved()
        {
            base.OnChangesSaved();

            // Clearing after a successful save drops the pending entries, so a later save does not
            // store images for this batch again.
            if (this.mCommandData != null)
            {
                this.mCommandData.Clear();
            }
        }

        protected override void OnSavingChangesFailed()
        {
            base.OnSavingChangesFailed();

            // Pending entries are discarded on failure as well as on success.
            if (this.mCommandData != null)
            {
                this.mCommandData.Clear();
            }
        }

        private void StorePreviewImagesInDb(System.Collections.Generic.IEnumerable<PreviewStorageData> previewDataCollection)
        {
            // Example: of three pending entries, if one is already stored and one has no
            // LocalFileNameEnc, only the third gets an image row.
            PreviewStorageData[] newPreviewsWithImages = previewDataCollection.Where(d => !d.IsStored && !d.Preview.LocalFileNameEnc.IsNullOrEmpty()).ToArray();
            if (!newPreviewsWithImages.Any())
            {
                return;
            }
            var set = this.DatabaseContext.Set<FullSizePreviewImage>();
            foreach (PreviewStorageData previewData in newPreviewsWithImages)
            {
                // The hash of the image has not been calculated yet?
                MD5Hash imageHash = previewData.ImageHash;
                byte[] imageData = previewData.ImageBytes;
                if (imageData == null)
                {
                    // The file is read from disk only when no bytes were supplied; ReadAllBytes
                    // throws if the source file cannot be read.
                    imageData = File.ReadAllBytes(previewData.SourceFilePath.FullPath);
                }
                if (imageHash.IsEmpty)
                {
                    // The hash is computed from the same bytes that are stored, so it matches the
                    // image row's data.
                    imageHash = HashGenerators.MD5.GenerateHash(imageData);
                }

                FullSizePreviewImage preview = new FullSizePreviewImage(previewData.Preview, imageHash.ToString(), imageData);
                set.Add(preview);
                // Marked so that a repeated call before Clear skips this entry.
                previewData.IsStored = true;
            }
        }
    }
}
