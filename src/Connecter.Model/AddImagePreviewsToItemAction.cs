/*
 * Adds a set of image files as custom previews to one item inside an exclusive transaction and
 * reports the images that could not be added. The transaction first checks that the item's own
 * file exists. It then builds a list of PreviewData, either from linked paths or from file bytes
 * kept only when their MD5 hash is new. It saves that list through a workspace command that finds
 * or creates the item's entity. Per-image outcomes gather in mResults and created preview objects
 * gather in mAddedPreviews, and both are read when the result is built.
 */
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.Cryptography;
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.IO;
using FreeImageAPI;
using System.Collections.Immutable;

namespace Connecter.Model
{
    internal class AddImagePreviewsToItemAction : Connecter.Model.Items.IItemsAction<AddImagePreviewsResult>
    {
        private bool mIsExecuted;
        private readonly IFileSystem mFileSystem;
        private readonly IItemsFactory mItemsFactory;
        private readonly IPathConverter mPathConverter;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IItemPreviewImagesDataProvider mPreviewImagesDataProvider;

        /// <summary>
        /// Images that passed every check and will be written; when it stays empty the workspace
        /// step is skipped.
        /// </summary>
        private readonly List<PreviewData> mPreviewsData;
        /// <summary>
        /// Outcome for each image handled, success or failure; only the failed ones reach the
        /// returned result.
        /// </summary>
        private readonly List<ImagePreviewAddResult> mResults;
        private readonly List<IImagePreview> mAddedPreviews;
        private readonly BaseItem mItem;
        private readonly ImageStorageMode mStorageMode;
        private readonly bool mInsertBeforeExistingPreviews;
        private readonly IEnumerable<FilePath> mPreviewsPaths;

        public Connecter.Model.TransationType TransationType
        {
            get { return Connecter.Model.TransationType.Exclusive; }
        }

        public IEnumerable<IBaseItem> TargetItems { get; private set; }

        public AddImagePreviewsToItemAction(IFileSystem fileSystem,
            IItemsFactory itemsFactory,
            IPathConverter pathConverter,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            IItemPreviewImagesDataProvider previewImagesDataProvider,
            AddImagePreviewsToItemActionParams prms)
        {

            this.mFileSystem = fileSystem;
            this.mItemsFactory = itemsFactory;
            this.mPathConverter = pathConverter;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mPreviewImagesDataProvider = previewImagesDataProvider;
            this.mItem = prms.Item;
            this.mStorageMode = prms.StorageMode;
            this.mPreviewsPaths = prms.PreviewPaths;
            this.mInsertBeforeExistingPreviews = prms.InsertBeforeExistingPreviews;

            // The action always targets exactly the one item it was given.
            this.TargetItems = new BaseItem[] { this.mItem };

            this.mPreviewsData = new List<PreviewData>();
            this.mResults = new List<ImagePreviewAddResult>();
            this.mAddedPreviews = new List<IImagePreview>();
        }

        public async Task<AddImagePreviewsResult> ExecuteAsync()
        {
            this.mIsExecuted = true;
            return await AddImagePreviewsToItemAsync().ConfigureAwait(false);
        }

        private Task<AddImagePreviewsResult> AddImagePreviewsToItemAsync()
        {
            return this.mTransactionManager.ExecuteTransactionAsync(Connecter.Model.TransationType.Exclusive, TransactionOptions.Default,
                async tx =>
            {
                // The flag is stored on the item before the check, so the item reflects the
                // file-system state even when the exception follows.
                mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
                if (mItem.IsFileMissingInFS)
                {
                    throw new UserException("Cannot add previews to a missing file");
                }

                await GetPreviewsToAddAsync().ConfigureAwait(false);
                // If every image was a duplicate or failed, no workspace command runs and the
                // result carries only failures.
                if (mPreviewsData.Any())
                {
                    await AddPreviewsToItemAsync(tx).ConfigureAwait(false);
                }

                return new AddImagePreviewsResult(mItem, mAddedPreviews,
                    mResults.Where(r => r.IsFailed).Select(r => r.ToFailedResult()).ToArray());
            });
        }

        private async Task GetPreviewsToAddAsync()
        {
            //if we aren't copying (storing) the preview images just create a path for referncing them
            if (this.mStorageMode == ImageStorageMode.LinkOnly)
            {
                GetPreviewsToAdd_LinkOnlyMode();
            }
            else
            {
                await GetImagePreviewsToAdd_StoreFullSizePreviewsMode().ConfigureAwait(false);
            }
        }

        private void GetPreviewsToAdd_LinkOnlyMode()
        {
            // The set holds existing custom preview paths and also absorbs each accepted input
            // path, so it drops repeats both against the item and within the input.
            var existingPreviews = this.mItem.GetImagePreviews().OfType<CustomImagePreview>()
                .ToHashSet(p => p.FilePath);

            var previewsToAdd = new HashSet<FilePath>();
            foreach (var previewPath in mPreviewsPaths)
            {
                // Example: existing preview A and input [A, B, B] give previewsToAdd = {B},
                // because Add returns false for A and for the second B.
                if (existingPreviews.Add(previewPath))
                {
                    previewsToAdd.Add(previewPath);
                }
            }

            foreach (var filePath in previewsToAdd)
            {
                FilePath path;
                // The converted path is what gets stored, while the original path is read to
                // measure the image and is used in failure results.
                if (mPathConverter.TryConvertFilePath(filePath, out path))
                {
                    var width = 0;
                    var height = 0;
                    // If FreeImage cannot open the file, the image is recorded as CorruptedFile
                    // and skipped, and the rest still proceed.
                    try
                    {
                        using (var img = new FreeImageBitmap(filePath.FullPath))
                        {
                            width = img.Width;
                            height = img.Height;
                        }
                    }
                    catch (Exception x)
                    {
                        Log.Error(x, "Error while trying to add preview");
                        mResults.Add(ImagePreviewAddResult.FailedFor(filePath, ImageFailedStatus.CorruptedFile));
                        continue;
                    }

                    mPreviewsData.Add(new PreviewData(path, width, height));
                }
                else
                {
                    Log.Error("ImagePath is not supported {0}", filePath);
                    mResults.Add(ImagePreviewAddResult.FailedFor(filePath, ImageFailedStatus.UnsupportedFileFormat));
                    continue;
                }
            }
        }

        private async Task GetImagePreviewsToAdd_StoreFullSizePreviewsMode()
        {
            // Hashes of images already stored for this item, so byte-identical copies are not
            // stored again.
            var existingHashes = await this.mPreviewImagesDataProvider.
                                    GetStoredImagesHashesForItemAsync(this.mItem)
                                    .ConfigureAwait(false);

            //no need to keep duplicate images
            var previewsStorageHashes = existingHashes.ToHashSet();
            previewsStorageHashes = new HashSet<MD5Hash>(previewsStorageHashes);

            foreach (var item in mPreviewsPaths)
            {
                try
                {
                    var imgData = await mFileSystem.ReadFileBytesAsync(item).ConfigureAwait(false);

                    var hash = HashGenerators.MD5.GenerateHash(imgData);
                    // An empty hash is skipped.
                    if (hash.IsEmpty)
                    {
                        continue;
                    }

                    // Example: two input files with the same bytes; the first is added and its
                    // hash joins the set, so the second matches and is dropped without a result
                    // entry.
                    if (!previewsStorageHashes.Contains(hash))
                    {
                        int width = 0;
                        int height = 0;
                        // Dimensions are decoded from the bytes already in memory, so the file is
                        // read once.
                        using (var ms = new MemoryStream(imgData))
                        using (var img = new FreeImageBitmap(ms))
                        {
                            width = img.Width;
                            height = img.Height;
                        }

                        // The bytes and hash travel with the preview so the data provider can
                        // store the full-size copy.
                        var imgStorageData = new FullSizePreviewStorageData(imgData, hash);
                        this.mPreviewsData.Add(new PreviewData(item, width, height, imgStorageData));

                        previewsStorageHashes.Add(hash);
                    }
                }
                catch (Exception x)
                {
                    Log.Error(x, "Error while trying to add preview");

                    this.mResults.Add(ImagePreviewAddResult.FailedFor(item, ImageFailedStatus.CorruptedFile));
                }
            }
        }

        private async Task AddPreviewsToItemAsync(ITransaction transaction)
        {
            ItemEntity itemEntity = null;
            try
            {
                itemEntity = await AddPreviewsToWorkspaceAsync().ConfigureAwait(false);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to add image previews to item - {0}", this.mItem.FilePath);
                // Every pending preview is marked Unknown before the exception is rethrown out of
                // the transaction lambda, so no result object is built on this path.
                this.mResults.AddRange(this.mPreviewsData.Select(p => ImagePreviewAddResult.FailedFor(p.PreviewPath, ImageFailedStatus.Unknown)));
                throw;
            }

            // This runs after the workspace command has saved, so the entity passed here is the
            // one GetOrCreateItemEntity added.
            if (!this.mItem.IsCatalogued)
            {
                //if the item isn't catalogued succeeded - than the preview is stored on disk but not in cataloge - need to store it from cataloging
                BaseItemEnumerableExtensions.Catalogue(this.mItem, transaction, itemEntity);
            }

            if (itemEntity.Previews.Any())
            {
                // Preview objects are built from the saved entities, synchronized onto the item
                // under the same transaction, and kept for the returned result.
                var addedPreviews = this.mItemsFactory.CreatePreviews(itemEntity.Previews);
                this.mItem.SynchronizeCustomPreviews(transaction, addedPreviews);
                this.mAddedPreviews.AddRange(addedPreviews);
            }

            this.mResults.AddRange(itemEntity.Previews.Select(p => ImagePreviewAddResult.SuccessfulFor(p)));
        }

        private Task<ItemEntity> AddPreviewsToWorkspaceAsync()
        {
            // SaveChanges makes the command persist the entity and previews, and the lambda's
            // return value becomes the command's result.
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                //we might still not be catalogued since we need to insert the image to the cataloge and later on on catalogingn are id
                var ie = GetOrCreateItemEntity(cmdCtx);
                // The storage mode tells the previews provider whether to store bytes or only
                // reference paths.
                var previewEntities = cmdCtx.GetDataProvider<IItemPreviewsDataProvider>().Add(this.mPreviewsData, this.mStorageMode);

                // The flag decides whether the new previews go ahead of or after the item's
                // current ones.
                ie.AddPreviews(previewEntities, this.mInsertBeforeExistingPreviews);
                return ie;
            });
        }

        /// <summary>
        /// A catalogued item is loaded by ID, and a missing row throws, which
        /// AddPreviewsToItemAsync turns into Unknown failures before rethrowing. An uncatalogued
        /// item gets a new entity from its path, description and rating, added to the provider so
        /// the command saves it.
        /// </summary>
        private ItemEntity GetOrCreateItemEntity(IWorkspaceCommandContext cmdCtx)
        {
            ItemEntity itemEntity = null;
            var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
            if (this.mItem.IsCatalogued)
            {
                itemEntity = itemsDataProvider.FindByID(this.mItem.ID, ItemLoadOptions.Basic);

                if (itemEntity == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot find item with id {0}", this.mItem.ID));
                }
            }
            else
            {
                itemEntity = new ItemEntity(this.mItem.FilePath, this.mItem.Description, this.mItem.ItemRating);
                itemsDataProvider.Add(itemEntity);
            }
            return itemEntity;
        }

        public string Permissions
        {
            get { return "8d0cd632-52f4-4223-ad2f-20ea8882c255"; }
        }

        #region ImagePreviewAddResult

        /// <summary>
        /// One outcome per image; FailedStatus is set only on the failure paths and stays at its
        /// default for successes.
        /// </summary>
        private sealed class ImagePreviewAddResult
        {
            public bool IsSuccessful { get; private set; }

            public bool IsFailed { get { return !IsSuccessful; } }
            public FilePath ImagePath { get; private set; }
            public ImageFailedStatus FailedStatus { get; private set; }

            private ImagePreviewAddResult()
            {
            }

            /// <summary>
            /// The path comes from decoding the entity's OriginalFullPathEnc, not from the input
            /// list.
            /// </summary>
            public static ImagePreviewAddResult SuccessfulFor(Connecter.Model.BusinessObjects.PreviewEntity preview)
            {
                return ImagePreviewAddResult.FromPreview(preview, true);
            }

            public static ImagePreviewAddResult FailedFor(FilePath imagePath, ImageFailedStatus status)
            {
                return new ImagePreviewAddResult()
                {
                    IsSuccessful = false,
                    ImagePath = imagePath,
                    FailedStatus = status
                };
            }

            /// <summary>
            /// Failure built from a saved entity, so the path is decoded from the entity and the
            /// status is set afterwards.
            /// </summary>
            public static ImagePreviewAddResult FailedFor(Connecter.Model.BusinessObjects.PreviewEntity preview,
                ImageFailedStatus status)
            {
                var result = ImagePreviewAddResult.FromPreview(preview, false);
                result.FailedStatus = status;
                return result;
            }

            private static ImagePreviewAddResult FromPreview(Connecter.Model.BusinessObjects.PreviewEntity preview,
                bool isSuccessful)
            {
                return new ImagePreviewAddResult()
                {
                    IsSuccessful = isSuccessful,
                    ImagePath = FilePath.FromEncodedPath(preview.OriginalFullPathEnc)
                };
            }

            /// <summary>
            /// Converts to the public failure type; it is only called for failed entries when the
            /// action's result is assembled.
            /// </summary>
            public FailedPreviewResult ToFailedResult()
            {
                return new FailedPreviewResult(this.ImagePath, this.FailedStatus);
            }
        }

        #endregion
    }
}
