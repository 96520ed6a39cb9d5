/*
 * Manages the image previews attached to items: custom previews stored by the application, and the
 * native preview embedded in an item's own file. The thumbnail and full-size readers run on the
 * thread pool and go through a thumbnail helper, the preview images data provider or the previews
 * generator, with fallbacks to images generated from the item's file when no stored preview yields
 * one. Loading preview metadata, initializing the native preview and every add, delete or reorder
 * change for an item run under a per-item async lock and are then throttled by semaphores sized
 * from the processor count. Every change method loads the item's previews first, then builds an
 * action and hands it to the action execution manager. The constructor subscribes to setting, item
 * type, generator and message bus notifications, so that thumbnail caches are cleared and cached
 * preview paths follow merged or moved items and repositories.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Threading;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Connecter.Model.BusinessObjects.Cache;

namespace Connecter.Model.Items.Previews
{
    /// <summary>
    /// With a shared creation policy the container hands out a single instance, so the per-item
    /// lock, the semaphores and the event and message subscriptions made in the constructor are
    /// shared by every importer of the interface.
    /// </summary>
    [Export(typeof(IItemPreviewsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemPreviewsManager : IItemPreviewsManager
    {
        //Settings
        private readonly ThumbnailGenerationFlags ThumbnailGenerationFlags = ThumbnailGenerationFlags.Performance;

        //Dependencies
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemsFactory mItemsFactory;
        private readonly IItemTypeSystem mItemTypeSystem;
        /// <summary>
        /// Thumbnail cache that is cleared when the matching setting changes; see the settings
        /// handler.
        /// </summary>
        private readonly IItemPreviewsCache mPreviewsCache;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly ITransactionManager mTransactionManager;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IConcurrencyManager mConcurrencyManager;
        private readonly IImageFilesManager mImageFilesManager;
        /// <summary>
        /// Supplies the automatic hide preference used when an add request asks for the default
        /// hide behaviour.
        /// </summary>
        private readonly AddPreviewsSettingManager mAddPreviewsSettingManager;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Cache of previews keyed by file path; it is used to find a fallback native preview and
        /// to delete cached thumbnails when generator support changes.
        /// </summary>
        private readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
        private readonly IItemsActionExecutionManager mItemsActionExecutionManager;
        /// <summary>
        /// Source of stored custom preview images and of their storage type.
        /// </summary>
        private readonly IItemPreviewImagesDataProvider mItemPreviewImagesDataProvider;

        //Semaphores
        private readonly SemaphoreSlim mItemPreviewsLoadingSemaphore;
        /// <summary>
        /// Each change kind has its own semaphore. Each one is awaited while the per-item lock is
        /// already held, so it bounds how many changes of that kind run at once across different
        /// items.
        /// </summary>
        private readonly SemaphoreSlim mAddPreviewsActionsSemaphore;
        private readonly SemaphoreSlim mDeletePreviewsActionsSemaphore;
        private readonly SemaphoreSlim mChangePreviewPositionActionsSemaphore;

        //Locks
        private readonly AsyncLock<IBaseItem> mItemPreviewsActionsLock;
        
        //Private fields
        private readonly ImagePreviewsThumbnailsHelper mThumbnailsHelper;
        /// <summary>
        /// Not readonly because it is replaced when item type extensions change. Callers read the
        /// field at the moment of use, and the add path copies it to a local so that one call keeps
        /// using a single resolver.
        /// </summary>
        private IItemTypeResolver mTypeResolver;
        
        //Constructor
        [ImportingConstructor]
        public ItemPreviewsManager(IItemsFactory itemsFactory, 
            IItemsManager itemsManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ICachedPreviewsDataProvider cachedPreviewsDataProvider,
            IPreviewsGenerator previewsGenerator,
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IItemPreviewsCache previewsCache,
            ITransactionManager transactionManager,
            IItemTypeSystem itemTypeSystem,
            IPermissionsManager permissionsManager,
            IItemPreviewImagesDataProvider itemPreviewImagesDataProvider,
            IConcurrencyManager concurrencyManager,
            IRootRepositoriesContainer rootRepositoriesContainer,
            IItemsActionExecutionManager itemsActionExecutionManager,
            IImageFilesManager imageFilesManager,
            AddPreviewsSettingManager addPreviewsSettingManager)
        {
            //Assign dependencies
            mItemsFactory = itemsFactory;
            mItemsManager = itemsManager;
            mPreviewsCache = previewsCache;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCachedPreviewsDataProvider = cachedPreviewsDataProvider;
            this.mPreviewsGenerator = previewsGenerator;
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mTransactionManager = transactionManager;
            mItemTypeSystem = itemTypeSystem;
            mItemPreviewImagesDataProvider = itemPreviewImagesDataProvider;
            mPermissionsManager = permissionsManager;
            mConcurrencyManager = concurrencyManager;
            mItemsActionExecutionManager = itemsActionExecutionManager;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mImageFilesManager = imageFilesManager;
            mAddPreviewsSettingManager = addPreviewsSettingManager;
                        
            //Initialize locks
            mItemPreviewsActionsLock = new AsyncLock<IBaseItem>();

            //Create preview thumbnails manager
            mThumbnailsHelper = new ImagePreviewsThumbnailsHelper(fileSystem, settingsManager,
                   previewsCache, 
                   previewsGenerator,
                   cachedPreviewsDataProvider,
                   itemPreviewImagesDataProvider,
                   ThumbnailGenerationFlags);

            //Initialize semaphores
            mItemPreviewsLoadingSemaphore = new SemaphoreSlim(Environment.ProcessorCount);
            // Worked example: with 8 processors, loading allows 8 concurrent loads and each change
            // kind allows 4. With 1 processor, 1 / 2 is 0 in integer division and Math.Max raises
            // it to 1, so no semaphore starts with a count of zero that would block every waiter.
            int actionsConcurrencyLevel = Math.Max(1, Environment.ProcessorCount / 2);
            mAddPreviewsActionsSemaphore = new SemaphoreSlim(actionsConcurrencyLevel);
            mDeletePreviewsActionsSemaphore = new SemaphoreSlim(actionsConcurrencyLevel);
            mChangePreviewPositionActionsSemaphore = new SemaphoreSlim(actionsConcurrencyLevel);

            //Listen to events
            mSettingsManager.SettingChanged += this.OnSettingsManagerSettingChangedEventHandler;
            // The resolver is created before subscribing to extension changes, so the field
            // already holds a resolver when the first change event can arrive.
            mTypeResolver = mItemTypeSystem.CreateTypeResolver();
            mItemTypeSystem.ItemTypeExtensionsChanged += OnItemTypeSystemItemTypeExtensionsChangedEventHandler;

            //Initialize policies
            mPreviewsPolicy = new ImagePreviewPolicy(true, true);
            // Custom previews get the policy built with both flags true, and every other preview
            // gets this one; see GetPolicy.
            mNativePreviewsPolicy = new ImagePreviewPolicy(false, false);

            //React the supported extensions changed for images generator
            mPreviewsGenerator.PreviewsGenerationChanged += this.OnPreviewsGenerationChangedEventHandler;

            //Register to events to change chached preview file path when needed
            MessageBus.RegistedMessageHandler<ItemsMergedMessage>(this.OnItemsMergedMessageHandler);
            // A path change of a single item moves the cached previews registered under its old
            // path to the new one.
            MessageBus.RegistedMessageHandler<ItemFullPathChangedMessage>(this.OnItemFullPathChangedMessageHandler);
            // Repository-level messages rewrite the directory part of cached preview paths instead
            // of matching a single file path.
            MessageBus.RegistedMessageHandler<RepositoriesMergedMessage>(this.OnRepositoriesMergedMessageHandler);
            MessageBus.RegistedMessageHandler<RepositoryFullPathChangedMessage>(this.OnRepositoryFullPathChangedMessageHandler);
        }

        // Enums
        #region Enums

        #endregion

        // Constants
        #region Constants

        #endregion

        // Fields
        #region Fields
        private readonly ImagePreviewPolicy mPreviewsPolicy;
        /// <summary>
        /// Both policies are created once in the constructor and the same instances are returned on
        /// every GetPolicy call.
        /// </summary>
        private readonly ImagePreviewPolicy mNativePreviewsPolicy;
        #endregion

        // Events
        #region Events

        #endregion

        // IItemPreviewsManager
        #region IItemPreviewsManager

        // Supported Image Formats
        #region Supported Image Formats

        /// <inherit />
        public IReadOnlyList<FileExtension> SupportedImageFormats => mPreviewsGenerator.SupportedImageFormats;
        
        /// <inherit />
        public bool IsImageFormatSupported(FileExtension fileExt)
        {
            // Null or empty extensions are reported as unsupported without consulting the
            // generator's format list.
            if (fileExt.IsNullOrEmpty())
            {
                return false;
            }

            // Linear scan using FileExtension equality against each format the generator currently
            // reports, so support follows later changes to the generator's list.
            return SupportedImageFormats.Any(e => fileExt == e);
        }
        #endregion

        // Storage Type
        #region Storage Type
        
        public ImageStorageType GetStorageTypeForPreview(IImagePreview preview)
        {
            // The type tests run before the null test. A null preview fails both `is` checks and
            // falls through to the null branch, and any other preview type reaches the final
            // throw.
            if(preview is INativeImagePreview)
            {
                return ImageStorageType.LinkedFromFS;
            }
            else if(preview is ICustomImagePreview)
            {
                // Only custom previews have a variable storage type, decided by the images data
                // provider. Native previews always read from the item's file.
                return this.mItemPreviewImagesDataProvider.GetStorageType((ICustomImagePreview)preview);
            }
            else if(preview == null)
            {
                throw new ArgumentException("Preview cannot be null");
            }
            else
            {
                throw new ArgumentException("Invalid preview type");
            }
        }
        #endregion

        // Get Preview
        #region Get Custom Preview By Guid

        public async Task<ICustomImagePreview> GetCustomPreviewByGuidAsync(Guid guid, CancellationToken cancellation)
        {
            // The factory's cache is checked first. The workspace is queried by guid only on a
            // miss, and null is returned when neither source knows the guid.
            var customPreview = mItemsFactory.GetCachedPreviewWithGuid(guid);
            if(customPreview == null)
            {
                var entity = await mWorkspaceServiceProvider
                    .StartWorkspaceQueryAsync((queryContext) => queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>().GetByGuid(guid),
                    cancellation)
                    .ConfigureAwait(false);
                if(entity != null)
                {
                    // A found entity is turned into a preview object through the factory rather
                    // than being returned raw.
                    customPreview = mItemsFactory.CreatePreview(entity);
                }
            }
            
            return customPreview;
        }
        #endregion

        // Policy
        #region Policy
        
        /// <inherit />
        public ImagePreviewPolicy GetPolicy(IImagePreview preview)
        {
            // Tests the concrete CustomImagePreview class rather than the interface. Null and
            // every other type, including other ICustomImagePreview implementations, get the
            // native policy.
            if(preview is CustomImagePreview)
            {
                return this.mPreviewsPolicy;
            }

            return this.mNativePreviewsPolicy;
        }
        #endregion

        // Load Item Previews
        #region Load item Previews
        public async Task<LoadItemPreviewsResult> LoadItemPreviewsAsync(IBaseItem item, NativePreviewLoadOptions options, CancellationToken cancellation)
        {
            // Fast path that needs no lock. The non-locking loader repeats this check once the
            // lock is held, in case another caller finished loading meanwhile.
            if (item.PreviewsState == ItemPreviewsState.CustomPreviewsLoaded)
            {
                return LoadItemPreviewsResult.AlreadyLoaded;
            }

            // Holding the item's lock keeps this load and native initialization from interleaving
            // with add, delete or reorder changes on the same item.
            using (await this.mItemPreviewsActionsLock.AcquireLockAsync(item, cancellation).ConfigureAwait(false))
            {
                await this.LoadItemPreviewsNonLockigAsync(item, cancellation).ConfigureAwait(false);

                // With NativePreviewLoadOptions.Initialize the file's embedded preview is also read, but
                // only while its state is still IsLoadable.
                if (options == NativePreviewLoadOptions.Initialize && item.NativePreviewState == NativePreviewState.RequiresInitialization)
                {
                    // Only FileContentNotAvailableOnDisk changes the outcome. A native preview
                    // that turns out to be not available still yields Successful, because the
                    // custom previews did load.
                    var nativePreviewInitializationResult = await this.InitializeNativePreviewNonLockingAsync(item, cancellation).ConfigureAwait(false);
                    if(nativePreviewInitializationResult.Status ==  ReadMetadataFromFileStatus.FileContentNotAvailableOnDisk)
                    {
                        return LoadItemPreviewsResult.FailedForNativePreviewWithFileContentNotAvailableOnDisk;
                    }
                }

                return LoadItemPreviewsResult.Successful;
            }            
        }

        /// <summary>
        /// Locked form of native initialization, used by ReadNativePreviewAsync after its own load
        /// step has released the lock.
        /// </summary>
        public async Task<ReadMetadataFromFileResult<ImageResult>> InitializeNativePreviewAsync(IBaseItem item, CancellationToken cancellation)
        {
            using (await this.mItemPreviewsActionsLock.AcquireLockAsync(item, cancellation).ConfigureAwait(false))
            {
                return await this.InitializeNativePreviewNonLockingAsync(item, cancellation).ConfigureAwait(false);
            }
        }
        #endregion

        // Read Native Preview Thumbnail
        #region Read Native Preview Thumbnail
        /// <inherit />
        public async Task<ReadNativePreviewResult> ReadNativePreviewAsync(IBaseItem item, UnsupportedFullSizeResolutionStrategy fullSizePreviewResolutionStrategy, CancellationToken cancellation)
        {
            // Early exit when the item is already known to have no native preview, so nothing is
            // loaded or read.
            if (item.NativePreviewState == NativePreviewState.NotAvailable)
            {
                return ReadNativePreviewResult.NotAvailable;
            }

            // The state is read again after loading, because loading may resolve NotLoaded to
            // NotAvailable or to RequiresInitialization.
            if (item.NativePreviewState == NativePreviewState.NotLoaded)
            {
                // Loading with NativePreviewLoadOptions.DoNotInitialize resolves the native preview state
                // without reading the file; that reading happens just below, under its own lock.
                await this.LoadItemPreviewsAsync(item, NativePreviewLoadOptions.DoNotInitialize, cancellation).ConfigureAwait(false);
            }

            if (item.NativePreviewState == NativePreviewState.NotAvailable)
            {
                return ReadNativePreviewResult.NotAvailable;
            }

            ImageResult? thumbnail = null;

            if(item.NativePreviewState == NativePreviewState.RequiresInitialization)
            {
                // Initialization returns the thumbnail it produced, and that value is kept so the
                // thumbnail is not read a second time below.
                var initalizeResult = await this.InitializeNativePreviewAsync(item, cancellation).ConfigureAwait(false);
                if(initalizeResult.Status == ReadMetadataFromFileStatus.FileContentNotAvailableOnDisk)
                {
                    return ReadNativePreviewResult.FileContentNotAvailableOnDisk;
                }
                // For a successful initialization this is the freshly generated bitmap. For a
                // native preview that is not available it is ImageResult.Missing, and the state
                // check below returns first.
                thumbnail = initalizeResult.Value;
            }

            //The native preview state might have changed during initalize preview
            if(item.NativePreviewState == NativePreviewState.NotAvailable)
            {
                // Reached when the item was already initialized or when initialization succeeded.
                // From here on NativePreview is assumed non-null.
                return ReadNativePreviewResult.NotAvailable;
            }

            // The thumbnail is still null when no initialization ran in this call, so it is read
            // through the thumbnail helper instead.
            if (thumbnail is null)
            {
                var thumbnailResult = await this.GetPreviewThumbnailAsync(item.NativePreview!, cancellation).ConfigureAwait(false);
                thumbnail = thumbnailResult;
            }

            // The full-size image is always requested, with the caller's strategy for formats that
            // cannot be shown at full size.
            var previewResult = await this.GetPreviewFullSizeAsync(item.NativePreview!, fullSizePreviewResolutionStrategy, ImageGenerationOptions.None, cancellation).ConfigureAwait(false);

            // Both images must be present. A missing thumbnail or a failed full-size read gives
            // Missing rather than a partial result.
            if (thumbnail!.IsImageMissing || previewResult.HasFailed)
            {
                return ReadNativePreviewResult.Missing;
            }

            return ReadNativePreviewResult.Successful(thumbnail.Image!, previewResult.Image!);
        }

        /// <inherit />
        public async Task<GetPreviewImagesResult> GetPreviewImagesAsync(IImagePreview preview, UnsupportedFullSizeResolutionStrategy resolutionStrategy, CancellationToken cancellation)
        {
            // Same combination rule as ReadNativePreviewAsync, for a preview already in hand and
            // with no item state handling.
            var thumbnailImageResult = await this.GetPreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);
            var previewImageResult = await this.GetPreviewFullSizeAsync(preview, resolutionStrategy, ImageGenerationOptions.None, cancellation).ConfigureAwait(false);

            if(thumbnailImageResult!.IsImageMissing || previewImageResult.HasFailed)
            {
                return GetPreviewImagesResult.Missing;
            }

            return GetPreviewImagesResult.Successful(thumbnailImageResult.Image!, previewImageResult.Image!);
        }
        #endregion

        // Read Item Preview Thumbnail
        #region Read Item Preview Thumbnail


        /// <inherit />
        public async Task<BitmapSource?> GetMainPreviewThumbnailAsync(IBaseItem item, CancellationToken cancellation)
        {
            // Runs on the thread pool, so the callers' context is not used for the database, cache
            // and decoding work.
            return await Task.Run(async () => {

                // Order of lookup: the item's own main preview, then the catalogue, then the
                // path-keyed cache; see GetMainImagePreviewForItemAsync.
                var preview = await this.GetMainImagePreviewForItemAsync(item, cancellation).ConfigureAwait(false);

                if (preview is not null)
                {
                    var bitmap = await GetPreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);
                    // A missing preview or a missing thumbnail falls through to generating a
                    // thumbnail straight from the item's file.
                    if (bitmap is not null && !bitmap.IsImageMissing)
                    {
                        return bitmap.Image;
                    }
                }

                // The fallback uses the same generation flags as the thumbnail helper. The
                // returned Bitmap may still be null if generation yields nothing.
                return (await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(item.FilePath, cancellation, ThumbnailGenerationFlags).ConfigureAwait(false)).Bitmap;
            }, cancellation);
        }

        /// <inherit />
        public async Task<BitmapSource?> GetMainPreviewFullSizeAsync(IBaseItem item,
            UnsupportedFullSizeResolutionStrategy resolutionStrategy,
            ImageGenerationOptions imageGenerationOptions, 
            CancellationToken cancellation)
        {
            return await Task.Run(async () => {

                BitmapSource? image = null;

                var preview = await this.GetMainImagePreviewForItemAsync(item, cancellation).ConfigureAwait(false);
                if (preview is not null)
                {
                    // The full-size result may carry no image, for example ImageMissing, which
                    // leaves image null and triggers the fallback below.
                    var fullSizePreviewResult = await GetPreviewFullSizeAsync(preview, resolutionStrategy, imageGenerationOptions, cancellation).ConfigureAwait(false);

                    image = fullSizePreviewResult.Image;

                    // Cancellation is checked after each attempt, so a cancelled call throws
                    // instead of returning an image or starting the fallback.
                    cancellation.ThrowIfCancellationRequested();

                }

                // Null here means there was no preview, or the preview's full-size read produced
                // no image, so the image is generated from the item's file.
                if (image is null)
                {
                    var previewResut = await mPreviewsGenerator.GenerateFullSizePreviewForAsync(item.FilePath, cancellation).ConfigureAwait(false);
                    image = previewResut.Bitmap;
                    cancellation.ThrowIfCancellationRequested();
                }

                return image;
            }, cancellation);
        }

        /// <inheritdoc />
        public async Task<ImageResult?> GetPreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // All thumbnail work is delegated to the helper, which shares the previews
                    // cache, generator and data providers given to it in the constructor.
                    return await this.mThumbnailsHelper.GetPreviewThumbnailAsync(preview, cancellation)
                    .ConfigureAwait(false);                
                }
                catch(OperationCanceledException)
                {
                    // Cancellation is rethrown without logging. Any other error is logged with the
                    // preview and then rethrown, so callers still see the failure.
                    throw;
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Error whie getting preview thumbnail {0}", preview);
                    throw;
                }
            }, cancellation);
        }
        #endregion

        // Read Item Preview
        #region Read Item Preview

        /// <inherit />
        public async Task<GetPreviewImageResult> GetPreviewFullSizeAsync(IImagePreview imagePreview,
            UnsupportedFullSizeResolutionStrategy resolutionStrategy,
            ImageGenerationOptions imageGenerationOptions,
            CancellationToken cancellation)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    GetPreviewImageResult result;

                    // Custom previews are read from stored image data, and a null bitmap from the
                    // provider is reported as ImageMissing rather than as an error.
                    if (imagePreview is CustomImagePreview customPreview)
                    {
                        var bitmapSource = await this.mItemPreviewImagesDataProvider.GetFullSizeImageAsync(customPreview,
                            imageGenerationOptions, 
                            cancellation)
                            .ConfigureAwait(false);

                        if (bitmapSource is not null)
                        {
                            result = GetPreviewImageResult.Successful(bitmapSource);
                        }
                        else
                        {
                            result = GetPreviewImageResult.ImageMissing;
                        }
                    }
                    else
                    {
                        // Any preview that is not a CustomImagePreview is treated as native.
                        // Another type throws InvalidCastException, which the general catch below
                        // logs and rethrows.
                        var nativePreview = (NativeImagePreview)imagePreview!;
                        var filePath = nativePreview.FilePath;

                        var generateResult = await this.mPreviewsGenerator.GenerateFullSizePreviewForAsync(   filePath,
                            imageGenerationOptions,
                            cancellation).ConfigureAwait(false);

                        // Worked example: a native preview whose file format the generator cannot
                        // render at full size, requested with ProvideThumbnailInstead, returns the
                        // thumbnail as its full-size image. With any other strategy, the
                        // generator's ImageNotSupported status is converted as is.
                        if(generateResult.Status == ImageGenerationStatus.ImageNotSupported 
                            && resolutionStrategy == UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead)
                        {
                            //Get the thumbnail instead

                            var thumnailResult = await this.GetPreviewThumbnailAsync(imagePreview, cancellation).ConfigureAwait(false);
                            if (thumnailResult!.IsSuccessful)
                            {
                                result = GetPreviewImageResult.Successful(thumnailResult!.Image!);
                            }
                            else
                            {
                                result = GetPreviewImageResult.ImageMissing;
                            }
                        }
                        else
                        {
                            // The generator's status and bitmap are mapped to the result type by
                            // the conversion extension.
                            result = generateResult.ToGetPreviewResult();
                        }                        
                    }

                    return result;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (FileNotFoundException ex)
                {
                    // A missing file is logged and then turned into ImageMissing instead of
                    // propagating, unlike other exceptions, which are rethrown.
                    Log.Error(ex, "Error while getting full size preview {0}, File is missing", imagePreview);
                    return GetPreviewImageResult.ImageMissing;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while getting full size preview {0}", imagePreview);
                    throw;
                }
            }, cancellation);
        }
        #endregion

        // Change Preview
        #region Change Preview

        /// <inherit />
        public async Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(IBaseItem item,
            IEnumerable<FilePath> imagePaths, 
            ImageStorageMode storageMode,
            HidePreviewsOptions hidePreviewsOptions,
            CustomPreviewInsertPosition position)
        {
            //Validate permissions
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.AddCustomPreviews);

            // The resolver is copied once so that a concurrent extension change cannot swap it
            // between this check and later use in this call.
            var typeResolver = this.mTypeResolver;
            // The permission and type checks happen before any lock is taken, so rejected requests
            // throw without waiting on other work for the item.
            if (!typeResolver.ResolveType(item).SupportsPreviews(item.Extension))
            {
                throw new InvalidOperationException("Item type doesn't support previews");
            }

            // Only adding also takes the concurrency manager's item lock, acquired before the
            // preview lock. Any other path that takes both locks needs the same order to avoid the
            // two waiting on each other.
            using (await this.mConcurrencyManager.AcquireLockForItemAsync(item).ConfigureAwait(false))
            using (await this.mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                // Acquired inside both locks and always released in finally, so an exception from
                // loading or from the action does not leak a slot.
                await this.mAddPreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Loading cannot be cancelled here because this method takes no cancellation
                    // token. Loading ensures the action sees the item's current custom previews.
                    await this.LoadItemPreviewsNonLockigAsync(item, CancellationToken.None).ConfigureAwait(false);

                    //We use the automatic preference
                    bool hidePreviews = false;
                    // Default defers to the stored auto-hide preference, Hide forces true, and
                    // DoNotHide or any unknown value gives false.
                    switch (hidePreviewsOptions)
                    {
                        case HidePreviewsOptions.Default:
                            hidePreviews = this.mAddPreviewsSettingManager.AutoHidePreviews;
                            break;
                        case HidePreviewsOptions.Hide:
                            hidePreviews = true;
                            break;
                        case HidePreviewsOptions.DoNotHide:
                        default:
                            hidePreviews = false;
                            break;
                    }

                    // Default storage mode resolves to the user's configured mode, and any
                    // explicit mode passes through unchanged.
                    var targetStorageMode = storageMode == ImageStorageMode.Default ? this.mSettingsManager.ImageStorageMode : storageMode;
                    var actionParams = new AddImagePreviewsToItemActionParams(item, imagePaths, targetStorageMode, position, hidePreviews);
                    var action = new AddImagePreviewsToItemAction(mFileSystem,
                           mItemsFactory,
                           mItemsManager,
                           this.mTransactionManager,
                           mWorkspaceServiceProvider,
                           this.mRootRepositoriesContainer,
                           this.mItemPreviewImagesDataProvider,
                           this.mImageFilesManager,
                           actionParams);

                    // The action's own result is returned to the caller as the outcome of the add.
                    return await this.mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    this.mAddPreviewsActionsSemaphore.Release();
                }
            }
        }

        /// <inherit />
        public async Task DeleteCustomImagePreviewsAsync(IBaseItem item, IEnumerable<IImagePreview> previews)
        {
            //Validate permissions
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveCustomPreviews);

            using(await this.mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                // Same pattern as adding: per-item lock, then a kind-specific semaphore released
                // in finally, then loading before the action runs.
                await this.mDeletePreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    await this.LoadItemPreviewsNonLockigAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // Only CustomImagePreview instances from the argument are passed on, copied
                    // into an array. Native previews or other types in the input are dropped
                    // without error.
                    var action = new DeleteImagePreviewsFromItemAction(mItemsFactory,
                        this.mTransactionManager,
                        this.mWorkspaceServiceProvider,
                        new DeleteImagePreviewsFromItemActionPrams(item, previews.OfType<CustomImagePreview>().ToArray()));

                    await this.mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    this.mDeletePreviewsActionsSemaphore.Release();
                }
            }            
        }

        /// <inherit />
        public async Task DeleteAllCustomImagePreviewsAsync(IBaseItem item)
        {
            //Validate permissions
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveCustomPreviews);

            using (await this.mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                await this.mDeletePreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Loading first ensures that GetImagePreviews below returns the item's full
                    // set of stored previews and not a partial one.
                    await this.LoadItemPreviewsNonLockigAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // Every custom preview currently on the item is deleted. An item with no
                    // custom previews yields an empty array.
                    var action = new DeleteImagePreviewsFromItemAction(mItemsFactory,
                        this.mTransactionManager,
                        this.mWorkspaceServiceProvider,
                        new DeleteImagePreviewsFromItemActionPrams(item, item.GetImagePreviews().OfType<CustomImagePreview>().ToArray()));

                    await this.mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    this.mDeletePreviewsActionsSemaphore.Release();
                }
            }
        }

        /// <inherit />
        public async Task ChangeCustomPreviewPositionAsync(IBaseItem item, IImagePreview preview, int newPosition)
        {
            //Validate permissions
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.ReorderCustomPreviews);

            using (await this.mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                await this.mChangePreviewPositionActionsSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Loading happens before the cast below, so the item's previews are current
                    // when the reorder is computed.
                    await this.LoadItemPreviewsNonLockigAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // The preview is cast to CustomImagePreview; passing a native preview throws
                    // InvalidCastException, after which finally still releases the semaphore.
                    var action = new ChangeImagePreviewPositionAction(mItemsFactory, 
                        this.mTransactionManager, 
                        this.mWorkspaceServiceProvider, 
                        new ChangeImagePreviewPositionActionParams(item, (CustomImagePreview)preview, newPosition));
                    await this.mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    this.mChangePreviewPositionActionsSemaphore.Release();
                }
            }
        }
        #endregion

        #endregion

        // Public methods types
        #region Public methods types

        #endregion

        // Private methods
        #region Private methods

        #region Get main image preview

        private async Task<IImagePreview?> GetMainImagePreviewForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            // The item's own main preview wins. The lookups below run only when the item has none.
            IImagePreview? previewFull = item.MainImagePreview;

            if (previewFull is null)
            {
                IImagePreview? preview = null;
                // Only catalogued items are looked up in the workspace, by item ID.
                if (item.IsCatalogued)
                {
                    var previewEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>()
                    .FindMainImagePreview(item.ID), cancellation)
                    .ConfigureAwait(false);

                    if (previewEntity is not null)
                    {
                        preview = mItemsFactory.CreatePreview(previewEntity);
                    }
                }

                if (preview is null)
                {
                    // Fallback for uncatalogued items or catalogue misses: the first cached
                    // preview recorded for the item's file path becomes a native preview.
                    var cachedItem = await mCachedPreviewsDataProvider.GetCacheItemByFilePathAsync(item.FilePath, cancellation).ConfigureAwait(false);
                    if (cachedItem is not null)
                    {
                        // The cache entry is cast to the concrete CacheItem to reach its preview
                        // list. An entry with an empty list leaves preview null.
                        var firstPreview = ((CacheItem)cachedItem).Previews.FirstOrDefault();
                        if (firstPreview is not null)
                        {
                            // The cached index, width and height are carried over, so a native
                            // preview can be built without reading the file again.
                            preview = new NativeImagePreview(item.FilePath, firstPreview.Index, firstPreview.Width, firstPreview.Height);
                        }
                    }
                }

                
                previewFull = preview;
            }

            return previewFull;
        }
        #endregion

        #region LoadPreview
        /// <summary>
        /// Loads custom preview images for item and populates metadata
        /// </summary>
        private async Task LoadItemPreviewsNonLockigAsync(IBaseItem item, CancellationToken cancellation)
        {
            // This repeated check makes the method cheap when loading already happened, including
            // for callers that reached here after waiting on the per-item lock.
            if(item.PreviewsState == ItemPreviewsState.CustomPreviewsLoaded)
            {
                return;
            }

            // Bounds concurrent loads across all items to the processor count. It is awaited with
            // the caller's token, so a cancelled wait throws before the action is created.
            await mItemPreviewsLoadingSemaphore.WaitAsync(cancellation).ConfigureAwait(false);
            try
            {
                // The manager passes itself to the action, together with the current type resolver
                // and the cancellation token used for the load.
                var action = new LoadItemPreviewsAction(this.mFileSystem,
                       this.mItemsFactory,
                       this,
                       this.mPreviewsGenerator,
                       this.mWorkspaceServiceProvider,
                       this.mCachedPreviewsDataProvider,
                       this.mTypeResolver,
                       cancellation,
                       new LoadItemPreviewsActionParams(item));

                await action.ExecuteAsync().ConfigureAwait(false);
            }
            finally
            {
                // Released in finally, so a failing or cancelled action still frees its slot.
                mItemPreviewsLoadingSemaphore.Release();
            }
        }
        #endregion

        #region InitializeNativePreview
        /// <summary>
        /// Stores the size information for native preview
        /// </summary>
        private async Task<ReadMetadataFromFileResult<ImageResult>> InitializeNativePreviewNonLockingAsync(IBaseItem item, CancellationToken cancellation)
        {
            try
            {
                // When custom previews are loaded, or the native state is NotLoaded or
                // NotAvailable, and a native preview object already exists, only its thumbnail is
                // read and no file metadata is generated.
                if ((item.PreviewsState == ItemPreviewsState.CustomPreviewsLoaded || item.NativePreviewState == NativePreviewState.NotLoaded || item.NativePreviewState == NativePreviewState.NotAvailable) && item.NativePreview!=null)
                {
                    //The preview is already loaded, we just need the thumbnail
                    var thumbnail = await this.GetPreviewThumbnailAsync(item.NativePreview, cancellation).ConfigureAwait(false);
                    // The thumbnail result is wrapped as Successful even if the thumbnail itself
                    // is reported missing.
                    return ReadMetadataFromFileResult.Successful(thumbnail!);
                }

                // Cast to the concrete item class to call LoadNativePreview. Another IBaseItem
                // implementation throws InvalidCastException, which the catch below logs and
                // rethrows.
                var realItem = (Model.BusinessObjects.BaseItem)item;

                var result = await this.mThumbnailsHelper.GenerateNativePreviewAsync(realItem.FilePath, cancellation).ConfigureAwait(false);
                ReadMetadataFromFileResult<ImageResult>? resultMetadata = null;
                switch (result.Status)
                {
                    case GenerateNativePreviewStatus.Successful:
                        // A successful generation stores the native preview on the item and
                        // returns the generated bitmap as the thumbnail.
                        realItem.LoadNativePreview(result.NativePreview!);
                        resultMetadata = ReadMetadataFromFileResult.Successful(new ImageResult(result.Bitmap!));
                        break;
                    case GenerateNativePreviewStatus.NativePreviewNotAvaialabe:
                        // Storing null records that the file has no native preview, so later reads
                        // see that state.
                        realItem.LoadNativePreview(null);
                        resultMetadata = ReadMetadataFromFileResult.NotAvailable(ImageResult.Missing);
                        break;
                    case GenerateNativePreviewStatus.ContentNotAvailableOnDisk:
                        // The item is left untouched when the file's content is not on disk, so a
                        // later call can try again once the content is available.
                        resultMetadata = ReadMetadataFromFileResult.FileContentNotAvailableOnDisk(ImageResult.Missing);
                        break;
                }

                return resultMetadata!;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while initializing native preview for {0}", item);
                throw;
            }
        }
        #endregion


        #endregion

        // Protected methods
        #region Protected methods

        #endregion

        // Private methods
        #region Private methods

        #region Clear cached thumbnails
        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            // Thumbnails are cleared only for a setting change whose value equals this constant,
            // and every other setting change is ignored.
            if (e.Value == 47)
            {
                mPreviewsCache.ClearThumbnails();
            }
        }

        /// <summary>
        /// Event handler declared async void, so its exceptions are caught and logged here rather
        /// than escaping to the raising context.
        /// </summary>
        private async void OnPreviewsGenerationChangedEventHandler(object sender, SingleValueEventArgs<IEnumerable<FileExtension>> e)
        {
            try
            {
                // Cached thumbnails for the affected extensions are deleted first. The change
                // message is published only if that deletion succeeded, so listeners reload
                // against a cleared cache.
                await this.mCachedPreviewsDataProvider.DeleteCachedThumbnailsForExtensionsAsync(e.Value).ConfigureAwait(false);
                MessageBus.PublishEvent(new PreviewImagesChanged(e.Value));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting chached thumbnails");
            }
        }
        #endregion

        #region Message Handlers
        //Change the file path of the item thumbnail in 
        private void OnItemsMergedMessageHandler(ItemsMergedMessage message)
        {
            // Previews cached under the source item's path are repointed to the target item's path
            // within the merge's transaction.
            var previews = mItemsFactory.GetCachedPreviews(message.SourceItem.FilePath);
            foreach (var preview in previews)
            {
                preview.ChangeFilePath(message.Transaction, message.TargetItem.FilePath);
            }
        }

        private void OnItemFullPathChangedMessageHandler(ItemFullPathChangedMessage message)
        {
            // Previews are looked up by the old path carried in the message, because the item
            // already reports its new path.
            var previews = mItemsFactory.GetCachedPreviews(message.OldItemPath);
            foreach (var preview in previews)
            {
                preview.ChangeFilePath(message.Transaction, message.Item.FilePath);
            }
        }

        //Change the filePath of the thumbnail of actions where the source included thumbnails from the old repository
        private void OnRepositoriesMergedMessageHandler(RepositoriesMergedMessage message)
        {
            // Every cached preview under the source repository's directory has that prefix
            // replaced with the target repository's directory within the message's transaction.
            var sourceRepositoryPath = message.SourceRepository.DirectoryPath;
            var targetRepositoryPath = message.TargetRepository.DirectoryPath;

            var previews = mItemsFactory.GetCachedPreviewsFromDirectory(sourceRepositoryPath, true);
            foreach (var preview in previews)
            {
                preview.ReplaceDirectoryPath(message.Transaction, sourceRepositoryPath, targetRepositoryPath);
            }
        }

        private void OnRepositoryFullPathChangedMessageHandler(RepositoryFullPathChangedMessage message)
        {
            // Same rewrite as for a merge, from the repository's old directory to its current one.
            var sourceRepositoryPath = message.OldRepositoryPath;
            var targetRepositoryPath = message.Repository.DirectoryPath;

            var previews = mItemsFactory.GetCachedPreviewsFromDirectory(sourceRepositoryPath, true);
            foreach (var preview in previews)
            {
                preview.ReplaceDirectoryPath(message.Transaction, sourceRepositoryPath, targetRepositoryPath);
            }
        }
        #endregion

        #region IItemTypeSystem events

        //Update the type resolver when the item type extensions are changed
        private void OnItemTypeSystemItemTypeExtensionsChangedEventHandler(object sender, SingleValueEventArgs<ItemTypeID> e)
        {
            // The whole resolver is replaced rather than updated, so readers see either the old or
            // the new instance and never a partly updated one.
            this.mTypeResolver = mItemTypeSystem.CreateTypeResolver();
        }
        #endregion


        #endregion
    }
}
