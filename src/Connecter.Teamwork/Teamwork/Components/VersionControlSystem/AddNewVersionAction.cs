/*
 * Adds content to an item under version control, either as a new version of the item or as a new
 * variant attached to an existing version. The constructor chooses where content is stored, based
 * on the target type. ExecuteCoreAsync then checks that the content exists, validates the
 * description, collects preview sources and catalogs the item, all outside any transaction. Inside
 * a concurrent transaction, AddNewVersionAsync stores the content, then the previews and
 * thumbnails, then writes the workspace entities. The steps pass data through the fields
 * mCurrentItemHash, mPreviewDataList and FileSize, and OnExecutionFinished clears that state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Cryptography;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// The generic argument is the action's result type, and the item from the parameters becomes
    /// the base action's Item.
    /// </summary>
    internal class AddNewVersionAction : VersionControlItemActionBase<AddNewVersionResult>
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IStorageProvider mStorageProvider;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly ITransactionManager mTransactionManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Carries the item, target, content source, description, publisher, statuses, comment,
        /// custom previews and upload progress that every step reads.
        /// </summary>
        private readonly AddNewVersionActionParams mParams;

        /// <summary>
        /// Set only for a Version target. It is used both as the storage subfolder name and as the
        /// new variant's id, so the stored files and the variant entity share one guid.
        /// </summary>
        private Guid mVariantGuid;
        /// <summary>
        /// Written by whichever content-storing path runs. It is then read by the duplicate check,
        /// by both workspace writers, and as the preview hash when the item serves as its own
        /// preview, so it must be set before any of those run.
        /// </summary>
        private SHA256Hash mCurrentItemHash;
        /// <summary>
        /// Every write made through StoreContentAsync lands here: content, previews and thumbnails
        /// alike.
        /// </summary>
        private StorageLocation mStorageLocation;

        /// <summary>
        /// Holds one entry per preview to store. Hashes and formats are filled in during
        /// StorePreviewsAsync and read when the preview entities are built.
        /// </summary>
        private readonly List<PreviewData> mPreviewDataList = new List<PreviewData>();

        public AddNewVersionAction(
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IStorageProvider storageProvider, 
            IImageFilesManager imageFilesManager, 
            IPreviewsGenerator previewsGenerator, 
            ITransactionManager transactionManager,
            IItemPreviewsManager itemPreviewsManager, 
            IWorkspaceServiceProvider workspaceServiceProvider,
            AddNewVersionActionParams prms)
            : base(prms.Item)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mStorageProvider = storageProvider;
            mImageFilesManager = imageFilesManager;
            mPreviewsGenerator = previewsGenerator;
            mTransactionManager = transactionManager;
            mItemPreviewsManager = itemPreviewsManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;

            // A plain version stores into the item's root folder. A variant gets a fresh guid and
            // its own subfolder. Any other target type fails at construction, before anything
            // runs.
            switch (mParams.Target.Type)
            {
                case AddNewVersionTargetType.Item:
                    mStorageLocation = StorageLocation.RootFolder;
                    break;
                case AddNewVersionTargetType.Version:
                    mVariantGuid = GuidGenerator.NewGuid();
                    mStorageLocation = StorageLocation.Subfolder(mVariantGuid);
                    break;
                default:
                    throw new NotSupportedException("Target type is not supported");
            }
        }

        /// <summary>
        /// Resolves to an empty path for a Variant content source, which falls to the default
        /// branch because its content already lives in storage rather than on disk.
        /// </summary>
        private FilePath ContentFilePath
        {
            get
            {
                switch (mParams.ContentSource.Type)
                {
                    case AddNewVersionContentSourceType.Item:
                        return mParams.Item.FilePath;
                    case AddNewVersionContentSourceType.File:
                        return mParams.ContentSource.FilePath;
                    default:
                        return FilePath.Empty;
                }
            }
        }

        public override VersionControlActionType Type
        {
            get
            {
                if (mParams.Target.Type == AddNewVersionTargetType.Version)
                    return VersionControlActionType.AddNewVariant;

                return VersionControlActionType.AddNewVersion;
            }
        }

        public override string Permissions
        {
            get
            {
                return ItemPermissions.VersionControl.AddItemVersion;
            }
        }

        public override string Description
        {
            get
            {
                if (mParams.Target.Type == AddNewVersionTargetType.Version)
                    return "Add Variant";

                return "Add to Version Control";
            }
        }

        /// <summary>
        /// The order of steps matters. Disk work runs before the transaction opens, and a
        /// description problem throws before any preview is generated or any item is catalogued.
        /// </summary>
        protected async override Task<IVersionControlActionResult> ExecuteCoreAsync()
        {
            AddActivity("Performing validations");

            // A missing file produces a failed result, not an exception, so the caller sees
            // ItemIsMissingInFS as a status.
            if (!IsContentAvailable())
                return AddNewVersionResult.Failed(mParams.Item.Guid, AddNewVersionStatus.ItemIsMissingInFS);

            ValidateDescription();

            // Load preview source
            await LoadPreviewSourceAsync().ConfigureAwait(false);

            // We could access disk here, so perform it outside transaction
            await CatalogItemIfNecessaryAsync().ConfigureAwait(false);

            // The transaction is committed, and whatever AddNewVersionAsync returns is passed
            // through unchanged, including its failure statuses.
            return await mTransactionManager.ExecuteConcurrentTransactionAsync<IVersionControlActionResult>(TransactionOptions.Commit, async tx =>
            {
                return await AddNewVersionAsync(tx).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty path counts as available. For example, a Variant source has no file path, so
        /// this check returns true and existence is left to the storage copy.
        /// </summary>
        private bool IsContentAvailable()
        {
            var filePath = ContentFilePath;
            if (filePath.IsNullOrEmpty())
                return true;

            return mFileSystem.FileExists(filePath);
        }

        private void ValidateDescription()
        {
            if (mParams.Description.IsNullOrEmpty())
                throw new ArgumentException("description cannot be empty");
        }

        /// <summary>
        /// Custom preview sources take precedence, and each one becomes its own entry, so several
        /// previews are possible only through them. Without them, at most one preview source is
        /// produced, based on the content source type.
        /// </summary>
        private async Task LoadPreviewSourceAsync()
        {
            // Load custom preview sources if any
            if (mParams.CustomPreviewSources.Any())
            {
                foreach (var customPreviewSource in mParams.CustomPreviewSources)
                {
                    var customSource = VersionPreviewSource.FromImageData(customPreviewSource.PreviewFileName, customPreviewSource.ImageData, customPreviewSource.ThumbnailData);
                    mPreviewDataList.Add(new PreviewData(customSource));
                }

                return;
            }

            VersionPreviewSource previewSource = null;

            // This local function writes the captured previewSource so that MeasureAsync can time
            // the generation step.
            async Task generatePreviewSourceAsync()
            {
                var service = new GetVersionPreviewSourceForItemAction(mFileSystem, mPreviewsGenerator, mItemPreviewsManager, new GetVersionPreviewSourceForItemActionParams(mParams.Item));
                // Like the front end, we generate preview synchronously when creating version for the first time
                // This way, the webserver that doesn't have the preview generation capability is not losing additional info
                previewSource = await service.ExecuteAsync().ConfigureAwait(false);
            }
            
            switch (mParams.ContentSource.Type)
            {
                case AddNewVersionContentSourceType.Item:
                {
                    await MeasureAsync("Generate preview", generatePreviewSourceAsync).ConfigureAwait(false);
                    break;
                }
                case AddNewVersionContentSourceType.File:
                    // The given file itself is treated as the preview source. The full-size image
                    // and thumbnail are generated from it later, in StorePreviewsAsync.
                    previewSource = VersionPreviewSource.FromFilePath(mParams.ContentSource.FilePath);
                    break;
                case AddNewVersionContentSourceType.Variant:
                {
                    // Load preview from the variant
                    var variantPreview = mParams.ContentSource.Variant.Previews.FirstOrDefault();
                    if (variantPreview == null)
                    {
                        // The variant was stored without previews, so continue without any
                        previewSource = VersionPreviewSource.None;
                        break;
                    }

                    // The preview and the thumbnail are fetched with separate storage options: the
                    // first from the preview file's extension, the second from the thumbnail
                    // format. Both are read from the variant's own storage location.
                    var mainDataStorageOptions = ContentStoragePolicy.GetStorageOptions(variantPreview.FileName.Extension);
                    var previewResult = await mStorageProvider.GetContentAsync(mParams.Item.Guid, variantPreview.Hash, mainDataStorageOptions, variantPreview.StorageLocation).ConfigureAwait(false);

                    var thumbnailDataStorageOptions = ContentStoragePolicy.GetStorageOptions(variantPreview.ThumbnailFormat);
                    var thumbnailResult = await mStorageProvider.GetContentAsync(mParams.Item.Guid, variantPreview.ThumbnailHash, thumbnailDataStorageOptions, variantPreview.StorageLocation).ConfigureAwait(false);

                    // If either fetch fails, no preview is kept, rather than keeping an image
                    // without its thumbnail.
                    if (previewResult.IsSuccessful && thumbnailResult.IsSuccessful)
                    {
                        previewSource = VersionPreviewSource.FromImageData(variantPreview.FileName, 
                            previewResult.FileContent, 
                            new VersionPreviewThumbnailData(thumbnailResult.FileContent, variantPreview.ThumbnailFormat));
                    }
                    else
                    {
                        // Mark as failure & continue, but don't store previews in this case
                        previewSource = VersionPreviewSource.None;
                    }

                    break;
                }
                default:
                    throw new NotSupportedException("Cotent source type not supported");
            }

            // A None or null source adds nothing, so no preview is stored and no preview entity is
            // created later.
            if (previewSource.IsNotNullOrNone())
                mPreviewDataList.Add(new PreviewData(previewSource));
        }

        /// <summary>
        /// Cataloguing runs only when IsCatalogued is false; an already catalogued item skips it.
        /// </summary>
        private async Task CatalogItemIfNecessaryAsync()
        {
            async Task catalogItemAsync()
            {
                await mItemsManager.CatalogueItemAsync(mParams.Item).ConfigureAwait(false);
            }

            if (mParams.Item.IsCatalogued == false)
                await MeasureAsync("Cataloging asset", catalogItemAsync).ConfigureAwait(false);
        }

        private async Task<AddNewVersionResult> AddNewVersionAsync(ITransaction tx)
        {
            // On a non-success status the method returns before any preview is stored or any
            // workspace entry is written.
            var status = await ValidateAndStoreItemContentAsync().ConfigureAwait(false);
            if (status != AddNewVersionStatus.Successful)
                return AddNewVersionResult.Failed(mParams.Item.Guid, status);

            // Previews are stored after the content because an item used as its own preview reuses
            // mCurrentItemHash, which the content step sets.
            if (mPreviewDataList.Any())
                await StorePreviewsAsync().ConfigureAwait(false);

            async Task addNewVariantToWorkspaceAsync()
            {
                await AddNewVariantToWorkspaceAsync(tx).ConfigureAwait(false);
            }

            // A variant is attached to the version chosen in the target. A new version is created
            // and its details are then added to the item through the same transaction.
            if (mParams.Target.Type == AddNewVersionTargetType.Version)
            {
                await MeasureAsync("Add variant to worksace", addNewVariantToWorkspaceAsync).ConfigureAwait(false);
            }
            else
            {
                var workspaceVersion = await MeasureAsync("Add version to worksace", AddVersionToWorkspaceAsync).ConfigureAwait(false);
                mParams.Item.AddVersion(tx, workspaceVersion.CreateDetails());
            }

            return AddNewVersionResult.Successful(mParams.Item.Guid);
        }

        /// <summary>
        /// Item and File sources are both read from ContentFilePath; a Variant source is copied
        /// from storage instead.
        /// </summary>
        private async Task<AddNewVersionStatus> ValidateAndStoreItemContentAsync()
        {
            switch (mParams.ContentSource.Type)
            {
                case AddNewVersionContentSourceType.Item:
                case AddNewVersionContentSourceType.File:
                    return await ValidateAndStoreItemContentFromItemOrFileAsync().ConfigureAwait(false);
                case AddNewVersionContentSourceType.Variant:
                {
                    return await ValidateAndStoreItemContentFromVariantAsync().ConfigureAwait(false);
                }
                default:
                    throw new NotSupportedException("ContentSourceType is not supported");
            }
        }

        private async Task<AddNewVersionStatus> ValidateAndStoreItemContentFromItemOrFileAsync()
        {
            // The stream is opened once, hashed, rewound and then stored, so the file is read
            // twice but opened only once.
            using (var fileStream = mFileSystem.OpenFileStreamForReading(ContentFilePath))
            {
                void generateContentHash()
                {
                    mCurrentItemHash = HashGenerators.SHA256.GenerateHash(fileStream);
                }

                Measure("Generate content hash", generateContentHash);

                // The duplicate check applies only to Item targets, so a variant whose content
                // equals the last version is still stored. When the hashes match, nothing is
                // written and FileContentSameAsLastVersion is returned.
                if (mParams.Target.Type == AddNewVersionTargetType.Item && IsLastVersionWithSameContent())
                    return AddNewVersionStatus.FileContentSameAsLastVersion;

                // Hashing reads the stream forward. Without this reset, the store would begin
                // wherever hashing stopped.
                fileStream.Position = 0;
                // Storage options come from the item's file extension, even when the bytes come
                // from a File source.
                var storageOptions = ContentStoragePolicy.GetStorageOptions(mParams.Item.FilePath.FileExtension);

                async Task storeContentAsync()
                {
                    await StoreContentAsync(fileStream, mCurrentItemHash, storageOptions).ConfigureAwait(false);
                }

                await MeasureAsync(GetStoringAssetOperation(storageOptions), storeContentAsync).ConfigureAwait(false);

                // The size is taken from the stream that was actually stored and is later written
                // into the version or variant entity.
                FileSize = fileStream.Length;

                return AddNewVersionStatus.Successful;
            }
        }

        /// <summary>
        /// No file is read here. The variant's stored content is copied into the root folder, and
        /// its hash and size are reused rather than recomputed.
        /// </summary>
        private async Task<AddNewVersionStatus> ValidateAndStoreItemContentFromVariantAsync()
        {
            var variant = mParams.ContentSource.Variant;
            // For example, if the variant's hash equals the latest version's hash, nothing is
            // copied and VariantContentSameAsLastVersion is returned.
            if (variant.Hash == mParams.Item.GetLastVersion().Hash)
                return AddNewVersionStatus.VariantContentSameAsLastVersion;

            await mStorageProvider.CopyContentAsync(mParams.Item.Guid, new CopyContentSource(variant.Hash, variant.StorageLocation), StorageLocation.RootFolder).ConfigureAwait(false);
            FileSize = variant.FileSize;
            mCurrentItemHash = variant.Hash;

            return AddNewVersionStatus.Successful;
        }


        /// <summary>
        /// Each preview is processed in turn, and every one goes through StoreThumbnailAsync after
        /// its own branch, including source types that have no branch here.
        /// </summary>
        private async Task StorePreviewsAsync()
        {
            // Store on disk
            foreach (var previewData in mPreviewDataList)
            {
                var previewSource = previewData.PreviewSource;
                async Task handlePreviewAsync()
                {
                    switch (previewSource.Type)
                    {
                        case VersionPreviewSourceType.ImageData:
                            await StorePreviewFromImageDataAsync(previewData).ConfigureAwait(false);
                            break;
                        case VersionPreviewSourceType.FilePath:
                            await TryStorePreviewFromFileAsync(previewData, previewSource.PreviewFilePath).ConfigureAwait(false);
                            break;
                        case VersionPreviewSourceType.Item:
                            await HandleUseItemAsItsOwnPreviewAsync(previewData).ConfigureAwait(false);
                            break;
                        default:
                            break;
                    }

                    await StoreThumbnailAsync(previewData).ConfigureAwait(false);
                }

                await MeasureAsync("Process and store preview", handlePreviewAsync).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The item can stand in as its own preview. Its content hash is reused as the preview hash
        /// when it is not an image, or when it is an image the policy does not want resized, so no
        /// second copy is stored.
        /// </summary>
        private async Task HandleUseItemAsItsOwnPreviewAsync(PreviewData previewData)
        {
            if (!mImageFilesManager.IsImage(Item))
            {
                previewData.PreviewHash = mCurrentItemHash;
                return;
            }

            var result = await mImageFilesManager.GetImageFileInfoAsync(mParams.Item, CancellationToken.None).ConfigureAwait(false);

            var info = result.ImageFileInfo;
            if (VersionPreviewPolicy.ShouldResizeFullSizePreview(info.Width, info.Height))
            {
                var previewResult = await mPreviewsGenerator.GenerateFullSizePreviewForAsync(mParams.Item.FilePath, CancellationToken.None).ConfigureAwait(false);
                // If generating the full-size image fails, PreviewHash stays unset and the preview
                // entity is created without one.
                if (!previewResult.IsSuccessful)
                    return;

                var resizedImage = previewResult.Bitmap.Resize(2048);
                using (var stream = PreviewSourceService.GetImageData(resizedImage).ToMemoryStream())
                {
                    await StorePreviewAsync(stream, previewData).ConfigureAwait(false);
                }
            }
            else
            {
                previewData.PreviewHash = mCurrentItemHash;
            }
        }

        /// <summary>
        /// Explicit thumbnail data wins. Otherwise only FilePath sources get a generated thumbnail;
        /// other sources leave ThumbnailHash unset.
        /// </summary>
        private async Task StoreThumbnailAsync(PreviewData previewData)
        {
            if (previewData.PreviewSource.ThumbnailData != null)
            {
                using (var stream = previewData.PreviewSource.ThumbnailData.ImageData.ToMemoryStream())
                {
                    await StoreThumbnailAsync(stream, previewData).ConfigureAwait(false);
                }
                return;
            }

            if (previewData.PreviewSource.Type != VersionPreviewSourceType.FilePath)
                return;

            // If the generator returns no image, no thumbnail is stored, and
            // GetThumbnailHashAsString later yields null.
            var thumbResult = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(previewData.PreviewSource.PreviewFilePath).ConfigureAwait(false);
            if (!thumbResult.HasImage)
                return;

            var encodedImage = thumbResult.Bitmap.EncodeImage();
            // The encoded format is recorded so that GetThumbnailFormat can report an extension
            // for FilePath sources.
            previewData.ThumbEncodedImageFormat = encodedImage.Format;

            using (var stream = encodedImage.ImageData.ToMemoryStream())
            {
                await StoreThumbnailAsync(stream, previewData).ConfigureAwait(false);
            }
        }


        private async Task StorePreviewFromImageDataAsync(PreviewData previewData)
        {
            using (var stream = previewData.PreviewSource.ImageData.ToMemoryStream())
            {
                await StorePreviewAsync(stream, previewData).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Any failure returns quietly, leaving the preview without a hash. The image is resized
        /// only when the policy asks for it, and the encoded format is recorded for
        /// GetPreviewFormat.
        /// </summary>
        private async Task TryStorePreviewFromFileAsync(PreviewData previewData, FilePath filePath)
        {
            var previewResult = await mPreviewsGenerator.GenerateFullSizePreviewForAsync(filePath, UnsupportedFullSizeResolutionStrategy.None).ConfigureAwait(false);
            if (!previewResult.IsSuccessful)
                return;

            BitmapSource resizedImage = null;
            if (VersionPreviewPolicy.ShouldResizeFullSizePreview(previewResult.Bitmap))
            {
                resizedImage = previewResult.Bitmap.Resize(2048);
            }
            else
            {
                resizedImage = previewResult.Bitmap;
            }

            var encodedData = resizedImage.EncodeImage();
            previewData.PreviewEncodedImageFormat = encodedData.Format;
            using (var stream = encodedData.ImageData.ToMemoryStream())
            {
                await StorePreviewAsync(stream, previewData).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The hash is computed first and becomes the storage key, then the stream is rewound so
        /// the store reads the whole image.
        /// </summary>
        private async Task StorePreviewAsync(MemoryStream stream, PreviewData previewData)
        {
            previewData.PreviewHash = HashGenerators.SHA256.GenerateHash(stream);
            stream.Position = 0;
            await StoreContentAsync(stream, previewData.PreviewHash, ContentStoragePolicy.PreviewStorageOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Works like StorePreviewAsync, but records the thumbnail hash. Thumbnails use the same
        /// preview storage options.
        /// </summary>
        private async Task StoreThumbnailAsync(MemoryStream stream, PreviewData previewData)
        {
            previewData.ThumbnailHash = HashGenerators.SHA256.GenerateHash(stream);
            stream.Position = 0;
            await StoreContentAsync(stream, previewData.ThumbnailHash, ContentStoragePolicy.PreviewStorageOptions).ConfigureAwait(false);
        }

        /// <summary>
        /// Every write made through here goes to mStorageLocation and reports through the same
        /// UploadProgress, so previews and thumbnails count toward progress along with the content.
        /// </summary>
        private async Task StoreContentAsync(Stream stream, SHA256Hash contentHash, ContentStorageOptions storageOptions)
        {
            var data = new ItemContentData(mParams.Item.Guid, contentHash, storageOptions, mStorageLocation);
            await mStorageProvider.StoreContentAsync(data, stream, mParams.UploadProgress).ConfigureAwait(false);
        }

        /// <summary>
        /// The target version is looked up by ID inside the workspace command and throws if it is
        /// gone. The variant reuses mVariantGuid, so it matches the subfolder that holds its
        /// content. The domain event is raised on the outer transaction, using the item's version
        /// with the same number.
        /// </summary>
        private async Task AddNewVariantToWorkspaceAsync(ITransaction tx)
        {
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                var version = ctx.ItemVersionProvider().GetVersionByID(mParams.Target.VersionDetails.ID);
                if (version == null)
                {
                    throw new InvalidOperationException("Version cannot be found");
                }

                var variant = version.AddVariant(mVariantGuid, mParams.Publisher, mParams.Description, mCurrentItemHash, mParams.Item.FileName, FileSize);
                tx.AddDomainEvent(new ItemVersionVariantAdded(Item, Item.GetVersionByNumber(version.VersionNumber), variant));

                foreach (var previewData in mPreviewDataList)
                {
                    // Preview entities are attached to the variant only after it exists, one per
                    // stored preview.
                    variant.Previews.Add(CreateVariantPreviewEntity(variant, previewData));
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the version entity with the item's next version number, attaches previews,
        /// applies each requested status in order, and adds the version. It also adds a comment
        /// when one was given. The entity is returned so the caller can register its details on the
        /// item.
        /// </summary>
        private async Task<VersionEntity> AddVersionToWorkspaceAsync()
        {
            return await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                var version = VersionEntity.Create(mParams.Item.ID, 
                                                   mParams.Item.Guid, 
                                                   mParams.Item.GetNextVersionNumber(), 
                                                   mParams.Publisher, 
                                                   mParams.Description, 
                                                   mCurrentItemHash,
                                                   mParams.Item.FileName.ToString(), 
                                                   FileSize);

                foreach (var previewData in mPreviewDataList)
                {
                    version.Previews.Add(CreateVersionPreviewEntity(version, previewData));
                }
                
                foreach (var status in mParams.Statuses)
                {
                    version.UpdateStatus(status, mParams.Publisher);
                }

                ctx.ItemVersionProvider().Add(version);
                if (mParams.Comment.IsNotNullOrEmpty())
                {
                    var comment = version.CreateComment(mParams.Publisher, mParams.Comment);
                    ctx.ItemVersionCommentsProvider().Add(comment);
                }
                
                return version;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The preview hash may be unset when generation failed, and the thumbnail hash and format
        /// may be null.
        /// </summary>
        private VersionPreviewEntity CreateVersionPreviewEntity(VersionEntity version, PreviewData previewData)
        {
            return new VersionPreviewEntity(version, previewData.PreviewSource.PreviewFileName.ToString(), GetPreviewFormat(previewData), previewData.PreviewHash,
                GetThumbnailHashAsString(previewData), GetThumbnailFormat(previewData));
        }

        /// <summary>
        /// Builds the same fields as CreateVersionPreviewEntity, attached to a variant instead of a
        /// version.
        /// </summary>
        private VersionVariantPreviewEntity CreateVariantPreviewEntity(VersionVariantEntity variant, PreviewData previewData)
        {
            return new VersionVariantPreviewEntity(variant, previewData.PreviewSource.PreviewFileName.ToString(), GetPreviewFormat(previewData), previewData.PreviewHash, 
                GetThumbnailHashAsString(previewData), GetThumbnailFormat(previewData));
        }

        /// <summary>
        /// Converts an unset or empty thumbnail hash to null rather than an empty string.
        /// </summary>
        private string GetThumbnailHashAsString(PreviewData previewData)
        {
            if (!previewData.ThumbnailHash.IsNullOrEmpty())
                return previewData.ThumbnailHash.ToString();

            return null;
        }

        /// <summary>
        /// FilePath sources take the extension of the format their thumbnail was encoded with, or
        /// null if there is none. Other sources report the format of their supplied thumbnail data,
        /// or null when none was supplied.
        /// </summary>
        private string GetThumbnailFormat(PreviewData previewData)
        {
            if (previewData.PreviewSource.Type == VersionPreviewSourceType.FilePath)
            {
                var extension = previewData.ThumbEncodedImageFormat.GetAssociatedExtension();
                if (extension.IsNullOrEmpty())
                    return null;

                return extension.Value;
            }
            else if (previewData.PreviewSource.ThumbnailData != null)
            {
                return previewData.PreviewSource.ThumbnailData.Format.ToString();
            }

            return null;
        }


        /// <summary>
        /// FilePath sources report the extension of the encoded preview. All other sources use the
        /// preview file name's extension; for example, a custom preview named "shot.png" yields its
        /// extension.
        /// </summary>
        private string GetPreviewFormat(PreviewData previewData)
        {
            if (previewData.PreviewSource.Type == VersionPreviewSourceType.FilePath)
            {
                var extension = previewData.PreviewEncodedImageFormat.GetAssociatedExtension();
                if (extension.IsNullOrEmpty())
                    return null;

                return extension.Value;
            }

            return previewData.PreviewSource.PreviewFileName.Extension.ToString();
        }

        /// <summary>
        /// This text only labels the timed step; compressed storage gets its own wording.
        /// </summary>
        private string GetStoringAssetOperation(ContentStorageOptions storageOptions)
        {
            if (storageOptions.ContentMode == ContentMode.Compressed)
                return "Compress and store asset content";

            return "Store asset content";
        }

        /// <summary>
        /// A mutable holder in which the source is fixed at creation while the hashes and formats
        /// fill in as storage proceeds.
        /// </summary>
        private class PreviewData
        {
            public readonly VersionPreviewSource PreviewSource;
            public SHA256Hash PreviewHash;
            public SHA256Hash ThumbnailHash;
            public EncodedImageFormat ThumbEncodedImageFormat;
            public EncodedImageFormat PreviewEncodedImageFormat;

            public PreviewData(VersionPreviewSource previewSource)
            {
                PreviewSource = previewSource;
            }
        }

        /// <summary>
        /// With no previous version this returns false, so an item's first version is always
        /// stored.
        /// </summary>
        private bool IsLastVersionWithSameContent()
        {
            var lastVersion = mParams.Item.GetLastVersion();
            return lastVersion != null && mCurrentItemHash == lastVersion.Hash;
        }

        protected override IVersionControlActionResult GetCancelledResult()
        {
            return AddNewVersionResult.Cancelled(mParams.Item.Guid);
        }

        /// <summary>
        /// Every exception maps to the same status; the exception itself is not carried in the
        /// result.
        /// </summary>
        protected override IVersionControlActionResult GetFailedResult(Exception ex)
        {
            return AddNewVersionResult.Failed(mParams.Item.Guid, AddNewVersionStatus.FailedWithUnexpectedError);
        }

        /// <summary>
        /// Statuses not listed here, Successful among them, produce no message.
        /// </summary>
        protected override string GetStatusMessage(AddNewVersionResult result)
        {
            switch (result.Status)
            {
                case AddNewVersionStatus.FailedWithUnexpectedError:
                    return "Unexpected error occured";
                case AddNewVersionStatus.ItemIsMissingInFS:
                    return "Asset is missing";
                case AddNewVersionStatus.VariantContentIsMissingInStorage:
                    return "Variant content is missing";
                case AddNewVersionStatus.FileContentSameAsLastVersion:
                    return "File content is same as in the latest version";
                case AddNewVersionStatus.VariantContentSameAsLastVersion:
                    return "Variant content is same as in the latest version";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The synchronizer is started but not awaited, so this handler returns without waiting for
        /// it to finish.
        /// </summary>
        protected override void OnExecutionFailed(Exception ex)
        {
            base.OnExecutionFailed(ex);

            if (ex is WorkspaceOperationException)
            {
                var wex = ex as WorkspaceOperationException;
                if (wex.Error == WorkspaceOperationError.UniqueViolation)
                {
                    // in case if item version conflict exception thrown
                    var synchronizer = new ItemVersionsSynchronizer(mTransactionManager, mWorkspaceServiceProvider, Item);
                    synchronizer.RunAsync();
                }
            }
        }

        /// <summary>
        /// Clears the per-run hash, variant guid, storage location and preview list after execution
        /// ends, whether it succeeded or not.
        /// </summary>
        protected override void OnExecutionFinished()
        {
            base.OnExecutionFinished();

            mCurrentItemHash = null;
            mVariantGuid = Guid.Empty;
            mStorageLocation = null;

            mPreviewDataList.Clear();
        }
    }
}
