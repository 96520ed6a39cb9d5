/*
 * Serves item preview images (custom images attached to an item and the native preview read from
 * the item file) and applies add, delete and reorder changes to an item's custom previews. Reads
 * go through the thumbnails helper, the previews generator, the workspace query service or the
 * image data provider, and many of them are wrapped in Task.Run. Any operation that touches an
 * item's preview collection first takes the per-item async lock, then one of the semaphores, and
 * then loads the previews through LoadItemPreviewsCoreAsync. Settings, item-type and generator
 * events, plus bus messages, keep the thumbnail cache, the type resolver and cached preview file
 * paths current.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Items.Previews;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.Model.Repositories;
using Connecter.Threading;

using sybelio;
using sybelio.IO;
using sybelio.Diagnostics;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

using CancellationRequest = System.Threading.CancellationToken;

namespace Connecter.Model
{
    /// <summary>
    /// MEF creates one shared instance for every importer, so the per-item lock and all the
    /// semaphores below limit concurrency across the whole container, not per caller.
    /// </summary>
    [Export(typeof(IItemPreviewsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemPreviewsManager : IItemPreviewsManager
    {
        /// <summary>
        /// A SettingChanged event whose value equals this constant makes the handler clear the
        /// thumbnail cache; other setting IDs are ignored.
        /// </summary>
        private const ushort ThumbnailSizeSettingID = 47;

        /// <summary>
        /// Delegates to the generator on each read, so the list changes whenever the generator's
        /// list does.
        /// </summary>
        public IReadOnlyList<FileExtension> SupportedImageFormats { get { return mPreviewsGenerator.SupportedImageFormats; } }

        private readonly IFileSystem mFileSystem;
        private readonly IItemsFactory mItemsFactory;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IPathConverter mPathConverter;
        private readonly IItemPreviewsCache mPreviewsCache;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly ITransactionManager mTransactionManager;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IConcurrencyManager mConcurrencyManager;

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
        private readonly IItemsActionExecutionManager mItemsActionExecutionManager;
        private readonly IItemPreviewImagesDataProvider mItemPreviewImagesDataProvider;

        /// <summary>
        /// The same flags go to the thumbnails helper and to the direct thumbnail generation in
        /// GetMainPreviewThumbnailAsync, so both thumbnail paths are produced with identical
        /// options.
        /// </summary>
        private readonly ThumbnailGenerationFlags ThumbnailGenerationFlags = ThumbnailGenerationFlags.CreateV7Thumbnails;

        /// <summary>
        /// Limits how many LoadItemPreviewsAction runs happen at once across all items; it is
        /// always taken after the per-item lock.
        /// </summary>
        private readonly SemaphoreSlim mItemPreviewsLoadingSemaphore;

        /// <summary>
        /// Each mutation kind has its own semaphore, so a burst of deletes cannot hold back adds or
        /// position changes.
        /// </summary>
        private readonly SemaphoreSlim mAddPreviewsActionsSemaphore;
        private readonly SemaphoreSlim mDeletePreviewsActionsSemaphore;
        private readonly SemaphoreSlim mChangePreviewPositionActionsSemaphore;

        /// <summary>
        /// Acquired per item around every load and mutation, so two operations on the same item
        /// never interleave while its preview collection is being read or changed.
        /// </summary>
        private readonly AsyncLock<IBaseItem> mItemPreviewsActionsLock;
        /// <summary>
        /// Not readonly: it is replaced when item type extensions change, and each action captures
        /// whichever resolver is current when it is built.
        /// </summary>
        private ItemTypeResolver mTypeResolver;

        /// <summary>
        /// Returned for custom previews and mNativePreviewsPolicy for everything else; see
        /// GetPolicy.
        /// </summary>
        private readonly ImagePreviewPolicy mPreviewsPolicy;
        private readonly ImagePreviewPolicy mNativePreviewsPolicy;
        private readonly ImagePreviewsThumbnailsHelper mThumbnailsHelper;

        [ImportingConstructor]
        public ItemPreviewsManager(IItemsFactory itemsFactory,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ICachedPreviewsDataProvider cachedPreviewsDataProvider,
            IPreviewsGenerator previewsGenerator,
            IPathConverter pathConverter,
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IItemPreviewsCache previewsCache,
            ITransactionManager transactionManager,
            IItemTypeSystem itemTypeSystem,
            IPermissionsManager permissionsManager,
            IItemPreviewImagesDataProvider itemPreviewImagesDataProvider,
            IConcurrencyManager concurrencyManager,
            IItemsActionExecutionManager itemsActionExecutionManager)
        {
            mItemsFactory = itemsFactory;
            mPreviewsCache = previewsCache;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCachedPreviewsDataProvider = cachedPreviewsDataProvider;
            mPreviewsGenerator = previewsGenerator;
            mFileSystem = fileSystem;
            mPathConverter = pathConverter;
            mSettingsManager = settingsManager;
            mTransactionManager = transactionManager;
            mItemTypeSystem = itemTypeSystem;
            mItemPreviewImagesDataProvider = itemPreviewImagesDataProvider;
            mPermissionsManager = permissionsManager;
            mConcurrencyManager = concurrencyManager;
            mItemsActionExecutionManager = itemsActionExecutionManager;

            mItemPreviewsActionsLock = new AsyncLock<IBaseItem>();

            // The helper receives the same cache, generator, data providers and flags as this
            // class, so thumbnails it produces are consistent with the direct generator calls made
            // here.
            mThumbnailsHelper = new ImagePreviewsThumbnailsHelper(fileSystem, settingsManager,
                previewsCache, previewsGenerator, cachedPreviewsDataProvider, itemPreviewImagesDataProvider,
                ThumbnailGenerationFlags);

            // Loading may use every processor, but each mutation kind gets half. For example, 8
            // processors allow 8 loads and 4 of each mutation; on 1 processor the Max keeps the
            // limit at 1 rather than 0, which would block every waiter forever.
            mItemPreviewsLoadingSemaphore = new SemaphoreSlim(Environment.ProcessorCount);
            int halfProcessorCount = Math.Max(1, Environment.ProcessorCount / 2);
            mAddPreviewsActionsSemaphore = new SemaphoreSlim(halfProcessorCount);
            mDeletePreviewsActionsSemaphore = new SemaphoreSlim(halfProcessorCount);
            mChangePreviewPositionActionsSemaphore = new SemaphoreSlim(halfProcessorCount);

            // events
            mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;

            // Built before the extensions-changed subscription, so the field holds a resolver
            // before any handler can replace it.
            mTypeResolver = new ItemTypeResolver(mItemTypeSystem);
            mItemTypeSystem.ItemTypeExtensionsChanged += OnItemTypeSystemItemTypeExtensionsChangedEventHandler;

            // The two bool arguments differ only by preview kind: custom previews get both set,
            // native previews get neither.
            mPreviewsPolicy = new ImagePreviewPolicy(true, true);
            mNativePreviewsPolicy = new ImagePreviewPolicy(false, false);

            mPreviewsGenerator.PreviewsGenerationChanged += OnPreviewsGenerationChangedEventHandler;

            // import export message handlers
            MessageBus.RegistedMessageHandler<ItemsMergedMessage>(OnItemsMergedMessageHandler);
            // Each handler below rewrites file paths of previews already cached in the items
            // factory, inside the transaction carried by the message.
            MessageBus.RegistedMessageHandler<ItemFullPathChangedMessage>(OnItemFullPathChangedMessageHandler);
            MessageBus.RegistedMessageHandler<RepositoriesMergedMessage>(OnRepositoriesMergedMessageHandler);
            MessageBus.RegistedMessageHandler<RepositoryFullPathChangedMessage>(OnRepositoryFullPathChangedMessageHandler);
        }

        /// <summary>
        /// Returns false for a null or empty extension without consulting the generator's list.
        /// </summary>
        public bool IsImageFormatSupported(FileExtension fileExt)
        {
            // check if null or empty if we don't have an extension we don't support
            if (fileExt.IsNullOrEmpty())
                return false;

            // Matching uses FileExtension's == operator against each supported format, so its
            // equality rules decide the result.
            return SupportedImageFormats.Any(e => fileExt == e);
        }

        /// <summary>
        /// Looks in the items factory's in-memory previews first and queries the workspace only on
        /// a miss.
        /// </summary>
        public async Task<ICustomImagePreview> GetCustomPreviewByGuidAsync(Guid guid, CancellationRequest cancellation)
        {
            var preview = mItemsFactory.GetCachedPreviewWithGuid(guid);
            if (preview != null)
                return preview;

            PreviewEntity entity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                var dataProvider = queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>();
                // May return null when no preview has this GUID; the method then returns null.
                return dataProvider.GetByGuid(guid);
            }, cancellation).ConfigureAwait(false);

            if (entity != null)
                preview = mItemsFactory.CreatePreview(entity) as CustomImagePreview;

            return preview;
        }

        /// <summary>
        /// Any preview that is not a CustomImagePreview, null included, gets the native policy.
        /// </summary>
        public ImagePreviewPolicy GetPolicy(IImagePreview preview)
        {
            if (preview is CustomImagePreview)
                return mPreviewsPolicy;

            return mNativePreviewsPolicy;
        }

        /// <summary>
        /// The type tests come before the null check because "is" is false for null, so null falls
        /// through to the first exception and any other type reaches the second.
        /// </summary>
        public ImageStorageType GetStorageTypeForPreview(IImagePreview preview)
        {
            if (preview is INativeImagePreview)
                return ImageStorageType.Linked;

            if (preview is ICustomImagePreview)
                return mItemPreviewImagesDataProvider.GetStorageType((ICustomImagePreview)preview);

            if (preview == null)
                throw new ArgumentException("Preview cannot be null");

            throw new ArgumentException("Invalid preview type");
        }

        /// <summary>
        /// Unlocked fast path; LoadItemPreviewsCoreAsync checks the state again under the lock
        /// because another caller may finish loading while this one waits.
        /// </summary>
        public async Task LoadItemPreviewsAsync(IBaseItem item, CancellationRequest cancellation)
        {
            if (item.PreviewsState == ItemPreviewsState.Loaded)
                return;

            using (IDisposable itemLock = await mItemPreviewsActionsLock.AcquireLockAsync(item, cancellation)
                .ConfigureAwait(false))
            {
                await LoadItemPreviewsCoreAsync(item, cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reuses existing data when it can and otherwise reads the native preview from the item
        /// file, storing it on the item. Cancellation is rethrown unlogged; any other exception is
        /// logged and rethrown.
        /// </summary>
        public async Task<ImageResult> InitializeNativePreviewAsync(IBaseItem item, CancellationRequest cancellation)
        {
            using (IDisposable itemLock = await mItemPreviewsActionsLock.AcquireLockAsync(item, cancellation)
                .ConfigureAwait(false))
            {

                try
                {
                    // Once previews are loaded, or the native preview was already read or found
                    // missing, the file is not processed again and only a thumbnail of the stored
                    // NativePreview is requested.
                    if (item.PreviewsState == ItemPreviewsState.Loaded ||
                        item.NativePreviewState == NativePreviewState.Successful ||
                        item.NativePreviewState == NativePreviewState.Missing)
                    {
                        // if the native preview has been read and preview was read
                        // just generate a thumbnail for the main preview
                        return await GetPreviewThumbnailAsync(item.NativePreview, cancellation)
                            .ConfigureAwait(false);
                    }

                    // at this point we need to do the full processing
                    // and generate the native preview from the item file
                    var connecterItem = ((BaseItem)item);
                    // Requires the item to be a BaseItem: the cast above throws for other
                    // IBaseItem types, and that error goes through the logging catch.
                    var generateResult = await mThumbnailsHelper.GenerateNativePreviewAsync(connecterItem.FilePath, cancellation)
                        .ConfigureAwait(false);

                    if (generateResult.HasNativePreview)
                    {
                        // load the native item
                        connecterItem.LoadNativePreview(generateResult.NativePreview);

                        // return the loaded image
                        return new ImageResult(generateResult.Bitmap);
                    }

                    // otherwise mark this item native preview missing
                    connecterItem.LoadNativePreview((NativeImagePreview)null);
                    // Loading a null native preview records the missing state on the item, so
                    // later calls stop at the early checks in ReadNativePreviewAsync.
                    return ImageResult.Missing;
                }
                catch (OperationCanceledException)
                {
                    // just rethrow - don't log the error in the cancellation case
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while initializing native preview for {0}", item);
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the item's native preview state forward step by step and checks for Missing after
        /// each step, since each step can set it. Trace: NotLoaded → the load sets NotRead →
        /// initialization reads the file and sets Successful → full size fetched → Successful
        /// result.
        /// </summary>
        public async Task<ReadNativePreviewResult> ReadNativePreviewAsync(IBaseItem item, CancellationRequest cancellation)
        {
            ReadNativePreviewResult resultSoFar = null;

            if (item.NativePreviewState == NativePreviewState.Missing)
                return ReadNativePreviewResult.Missing;

            if (item.NativePreviewState == NativePreviewState.NotLoaded)
            {
                // Takes the per-item lock itself; the lock is not held across the later steps of
                // this method.
                await LoadItemPreviewsAsync(item, cancellation).ConfigureAwait(false);
            }

            // after the previews have been loaded check again
            // whether the native preview is missing
            if (item.NativePreviewState == NativePreviewState.Missing)
                return ReadNativePreviewResult.Missing;

            ImageResult imageResult = null;

            if (item.NativePreviewState == NativePreviewState.NotRead)
            {
                // The thumbnail returned here is kept so it is not generated a second time below.
                imageResult = await InitializeNativePreviewAsync(item, cancellation).ConfigureAwait(false);
            }

            if (item.NativePreviewState == NativePreviewState.Missing)
                return ReadNativePreviewResult.Missing;

            if (imageResult == null)
            {
                // Reached only when initialization did not run, for instance when the state was
                // already Successful.
                imageResult = await GetPreviewThumbnailAsync(item.NativePreview, cancellation).ConfigureAwait(false);
            }

            // get the preview full size
            ImageResult imageSizeResult = await GetPreviewFullSizeAsync(item.NativePreview, cancellation).ConfigureAwait(false);

            // Missing if either the thumbnail or the full-size image is missing; a partial result
            // is never returned.
            if (imageResult.IsImageMissing || imageSizeResult.IsImageMissing)
            {
                resultSoFar = ReadNativePreviewResult.Missing;
            }
            else
            {
                resultSoFar = ReadNativePreviewResult.Successful(imageResult.Image, imageSizeResult.Image);
            }

            return resultSoFar;
        }

        /// <summary>
        /// The thumbnail and the full-size image are requested one after the other, not in
        /// parallel, and both must be present for a successful result.
        /// </summary>
        public async Task<GetPreviewImagesResult> GetPreviewImagesAsync(IImagePreview preview, CancellationRequest cancellation)
        {
            // get the preview thumbnail
            ImageResult previewThumbnail = await GetPreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);

            // get the preview full size
            ImageResult imageSizeResult = await GetPreviewFullSizeAsync(preview, cancellation).ConfigureAwait(false);

            if (previewThumbnail.IsImageMissing || imageSizeResult.IsImageMissing)
                return GetPreviewImagesResult.Missing;

            return GetPreviewImagesResult.Successful(previewThumbnail.Image, imageSizeResult.Image);
        }

        /// <summary>
        /// Uses the item's main custom or cached preview when it yields an image, and otherwise
        /// generates a thumbnail directly from the item file.
        /// </summary>
        public Task<BitmapSource> GetMainPreviewThumbnailAsync(IBaseItem item, CancellationRequest cancellation)
        {
            return Task.Run(async () =>
                {
                    // Try to find a custom image preview set to use as item main preview
                    var imagePreview = await GetMainImagePreviewForItemAsync(item, cancellation).ConfigureAwait(false);

                    if (imagePreview != null)
                    {
                        var imagePreveiwResult = await GetPreviewThumbnailAsync(imagePreview, cancellation).ConfigureAwait(false);
                        // A non-null result can still carry a missing image; in that case the
                        // thumbnail is generated from the item file below.
                        if (imagePreveiwResult != null && !imagePreveiwResult.IsImageMissing)
                            return imagePreveiwResult.Image;
                    }

                    // Otherwise try to generate a preview for the item itself
                    var thumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(item.FilePath, cancellation, ThumbnailGenerationFlags).ConfigureAwait(false);

                    // Direct generation ignores the previews cache and the item's preview state.
                    return thumbnailData.Bitmap;
                }, cancellation);
        }

        /// <summary>
        /// Same fallback order as GetMainPreviewThumbnailAsync, but for the full-size image, with
        /// cancellation checked after each stage.
        /// </summary>
        public Task<BitmapSource> GetMainPreviewFullSizeAsync(IBaseItem item, CancellationRequest cancellation)
        {
            return Task.Run(async () =>
                {
                    BitmapSource imageSource = null;

                    IImagePreview imagePreview = await GetMainImagePreviewForItemAsync(item, cancellation).ConfigureAwait(false);

                    if (imagePreview != null)
                    {
                        ImageResult imageResult = await GetPreviewFullSizeAsync(imagePreview, cancellation).ConfigureAwait(false);
                        // A Missing result carries no image, so imageSource stays null and the
                        // generator fallback below runs.
                        if (imageResult != null)
                            imageSource = imageResult.Image;

                        cancellation.ThrowIfCancellationRequested();
                    }

                    if (imageSource == null)
                    {
                        var previewResult = await mPreviewsGenerator.GenerateFullSizePreviewForAsync(item.FilePath, cancellation).ConfigureAwait(false);
                        imageSource = previewResult.Bitmap;

                        cancellation.ThrowIfCancellationRequested();
                    }

                    return imageSource;
                }, cancellation);
        }

        /// <summary>
        /// Runs the helper on the thread pool so callers on a UI thread do not run its synchronous
        /// parts. Cancellation is rethrown unlogged; other errors are logged and rethrown.
        /// </summary>
        public Task<ImageResult> GetPreviewThumbnailAsync(IImagePreview preview, CancellationRequest cancellation)
        {
            return Task.Run(async () =>
                {
                    try
                    {
                        return await mThumbnailsHelper.GetPreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // just rethrow - don't log the error in the cancellation case
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error whie getting preview thumbnail {0}", preview);
                        throw;
                    }
                }, cancellation);
        }

        /// <summary>
        /// Custom previews load from the image data provider; anything else is treated as a native
        /// preview and regenerated from its file path.
        /// </summary>
        public Task<ImageResult> GetPreviewFullSizeAsync(IImagePreview imagePreview, CancellationRequest cancellation)
        {
            return Task.Run(async () =>
                {
                    try
                    {
                        var customImagePreview = imagePreview as CustomImagePreview;

                        if (customImagePreview != null)
                        {
                            var bitmapImage = await mItemPreviewImagesDataProvider
                                .GetFullSizeImageAsync(customImagePreview, cancellation).ConfigureAwait(false);

                            return new ImageResult(bitmapImage);
                        }
                        else // just native images
                        {
                            // A preview that is neither custom nor native makes this cast throw,
                            // and that error is logged and rethrown by the general catch.
                            var nativePreview = (NativeImagePreview)imagePreview;
                            FilePath nativePreviewPath = nativePreview.FilePath;

                            GeneratePreviewResult generatePreviewResult = await mPreviewsGenerator
                                .GenerateFullSizePreviewForAsync(nativePreviewPath, cancellation)
                                .ConfigureAwait(false);

                            return new ImageResult(generatePreviewResult.Bitmap);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // just rethrow - don't log the error in the cancellation case
                        throw;
                    }
                    catch (FileNotFoundException fEx)
                    {
                        Log.Error(fEx, "Error while getting full size preview {0}, File is missing", imagePreview);
                        // Only a missing file becomes a Missing result; every other failure
                        // propagates to the caller.
                        return ImageResult.Missing;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while getting full size preview {0}", imagePreview);
                        throw;
                    }
                }, cancellation);
        }

        /// <summary>
        /// Validates, then takes the item concurrency lock, the per-item previews lock and the add
        /// semaphore in that order. The previews are loaded before the action runs, so it works on
        /// a complete collection.
        /// </summary>
        public async Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(IBaseItem item, IEnumerable<FilePath> imagePaths, ImageStorageMode storageMode, bool insertBeforeExistingPreviews)
        {
            // Checked before the type test and before any lock or semaphore is taken.
            mPermissionsManager.VerifyPermissions("8d0cd632-52f4-4223-ad2f-20ea8882c255");

            var type = mTypeResolver.ResolveType(item);
            // Uses the resolver current at call time, which reflects the latest item type
            // extension changes.
            if (!type.SupportsPreviews(item.Extension))
                throw new InvalidOperationException("Item type doesn't support previews");

            using (var itemLock = await mConcurrencyManager.AcquireLockForItemAsync(item).ConfigureAwait(false))
            using (IDisposable itemPreviewLock = await mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                // Waited inside both locks, so a slot is held only by a caller that already owns
                // the item.
                await mAddPreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    // load the item preview so we can change coll safe
                    await LoadItemPreviewsCoreAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // Default means use the global setting, read at call time; any explicit mode
                    // is passed through unchanged.
                    var expectedStorageMode = storageMode == ImageStorageMode.Default ? mSettingsManager.ImageStorageMode : storageMode;
                    var args = new AddImagePreviewsToItemActionParams(item, imagePaths, expectedStorageMode, insertBeforeExistingPreviews);

                    var action = new AddImagePreviewsToItemAction(mFileSystem, mItemsFactory, mPathConverter, mTransactionManager, mWorkspaceServiceProvider, mItemPreviewImagesDataProvider, args);
                    // The method takes no cancellation token, so the locks, loading and execution
                    // cannot be cancelled by the caller.
                    return await mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    mAddPreviewsActionsSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Same lock, semaphore and load order as adding, without the item concurrency lock.
        /// </summary>
        public async Task DeleteCustomImagePreviewsAsync(IBaseItem item, IEnumerable<IImagePreview> previews)
        {
            mPermissionsManager.VerifyPermissions("da40439d-cc80-4273-bf95-24834480ecd3");

            using (IDisposable itemPreviewsLock = await mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                await mDeletePreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    // load the item preview so we can change coll safe
                    await LoadItemPreviewsCoreAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // Only CustomImagePreview instances are kept; native previews in the input are
                    // dropped without error. ToArray snapshots the sequence before the action
                    // runs.
                    var args = new DeleteImagePreviewsFromItemActionPrams(item, previews.OfType<CustomImagePreview>().ToArray());
                    DeleteImagePreviewsFromItemAction action = new DeleteImagePreviewsFromItemAction(mItemsFactory, mTransactionManager, mWorkspaceServiceProvider, args);
                    await mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    mDeletePreviewsActionsSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Uses the same permission identifier and semaphore as DeleteCustomImagePreviewsAsync.
        /// </summary>
        public async Task DeleteAllCustomImagePreviewsAsync(IBaseItem item)
        {
            mPermissionsManager.VerifyPermissions("da40439d-cc80-4273-bf95-24834480ecd3");

            using (IDisposable itemPreviewsLock = await mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                await mDeletePreviewsActionsSemaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    // load the item preview so we can change coll safe
                    await LoadItemPreviewsCoreAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // Materialized with ToArray after loading so the action receives a fixed list,
                    // not a live view of the collection it is about to change.
                    var deletePreviewsArgs = new DeleteImagePreviewsFromItemActionPrams(item, ((IContainsPreviews)item).GetImagePreviews().OfType<CustomImagePreview>().ToArray());
                    var deletePreviewsAction = new DeleteImagePreviewsFromItemAction(mItemsFactory, mTransactionManager, mWorkspaceServiceProvider, deletePreviewsArgs);
                    await mItemsActionExecutionManager.ExecuteActionAsync(deletePreviewsAction).ConfigureAwait(false);
                }
                finally
                {
                    mDeletePreviewsActionsSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Moves one custom preview to newPosition under the per-item lock and the position
        /// semaphore.
        /// </summary>
        public async Task ChangeCustomPreviewPositionAsync(IBaseItem item, IImagePreview preview, int newPosition)
        {
            mPermissionsManager.VerifyPermissions("94eba9bc-55d0-45c5-add3-e404460cc83c");

            using (IDisposable itemPreviewsLock = await mItemPreviewsActionsLock.AcquireLockAsync(item).ConfigureAwait(false))
            {
                await mChangePreviewPositionActionsSemaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    // first ensure the item previews are loaded
                    await LoadItemPreviewsCoreAsync(item, CancellationToken.None).ConfigureAwait(false);

                    // A non-custom preview makes this cast throw inside the try, so the semaphore
                    // is still released; newPosition is passed to the action unchecked.
                    var args = new ChangeImagePreviewPositionActionParams(item, (CustomImagePreview)preview, newPosition);
                    var action = new ChangeImagePreviewPositionAction(mItemsFactory, mTransactionManager, mWorkspaceServiceProvider, args);
                    await mItemsActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
                }
                finally
                {
                    mChangePreviewPositionActionsSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Looks in three places in order: the item's in-memory main preview, the catalogue
        /// database by item ID for catalogued items, and the previews cache database keyed by file
        /// path. Returns null if none has a preview.
        /// </summary>
        private async Task<IImagePreview> GetMainImagePreviewForItemAsync(IBaseItem item, CancellationRequest cancellation)
        {
            if (((IContainsPreviews)item).MainImagePreview != null)
                return ((IContainsPreviews)item).MainImagePreview;

            IImagePreview itemPreview = null;

            if (item.IsCatalogued)
            {
                var previewEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                {
                    var dataProvider = queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>();
                    return dataProvider.FindMainImagePreview(item.ID);
                }, cancellation).ConfigureAwait(false);

                if (previewEntity != null)
                    itemPreview = mItemsFactory.CreatePreview(previewEntity);
            }

            // if the item is not catalogues
            // or it doesn't have any main preview
            if (itemPreview == null)
            {
                // get the cache item 
                var cachedItem = await mCachedPreviewsDataProvider.GetCacheItemByFilePathAsync(item.FilePath, cancellation)
                    .ConfigureAwait(false);

                if (cachedItem != null)
                {
                    // Only the first cached preview is used; its index and dimensions define a
                    // native preview on the item's own file.
                    CachePreview cachePreview = ((CacheItem)cachedItem).Previews.FirstOrDefault();
                    if (cachePreview != null)
                        itemPreview = new NativeImagePreview(item.FilePath, cachePreview.Index, cachePreview.Width, cachePreview.Height);
                }
            }

            return itemPreview;
        }

        /// <summary>
        /// Callers must already hold the per-item lock. The state is checked again here because a
        /// waiter may acquire that lock after another caller has finished loading.
        /// </summary>
        private async Task LoadItemPreviewsCoreAsync(IBaseItem item, CancellationRequest cancellation)
        {
            if (item.PreviewsState == ItemPreviewsState.Loaded)
                return;

            // Passing the token lets a cancelled caller leave the queue, but the mutation methods
            // pass CancellationToken.None and always wait.
            await mItemPreviewsLoadingSemaphore.WaitAsync(cancellation).ConfigureAwait(false);

            try
            {
                // Receives this manager and the resolver current at this moment, so a resolver
                // replaced later does not affect a load already under way.
                var action = new LoadItemPreviewsAction(mFileSystem, mItemsFactory, this, mPreviewsGenerator,
                    mWorkspaceServiceProvider, mCachedPreviewsDataProvider, mTypeResolver, cancellation,
                    new LoadItemPreviewsActionParams(item));

                await action.ExecuteAsync().ConfigureAwait(false);
            }
            finally
            {
                mItemPreviewsLoadingSemaphore.Release();
            }
        }

        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            if (e.Value == ThumbnailSizeSettingID)
                mPreviewsCache.ClearThumbnails();
        }

        /// <summary>
        /// async void: no caller observes this handler's task, so every failure is caught and
        /// logged here instead of escaping the event raise.
        /// </summary>
        private async void OnPreviewsGenerationChangedEventHandler(object sender, SingleValueEventArgs<IEnumerable<FileExtension>> e)
        {
            // automatically delete the cache database previews
            try
            {
                await mCachedPreviewsDataProvider.DeleteCachedThumbnailsForExtensionsAsync(e.Value).ConfigureAwait(false);

                // publish event for subscribers
                MessageBus.PublishEvent(new PreviewImagesChanged(e.Value));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting chached thumbnails");
            }
        }

        #region Handlers for import export

        private void OnItemsMergedMessageHandler(ItemsMergedMessage message)
        {
            // Previews cached under the source item's path are moved to the target item's path
            // within the merge transaction.
            IEnumerable<CustomImagePreview> previews = mItemsFactory.GetCachedPreviews(message.SourceItem.FilePath);
            foreach (CustomImagePreview preview in previews)
            {
                preview.ChangeFilePath(message.Transaction, message.TargetItem.FilePath);
            }
        }

        private void OnItemFullPathChangedMessageHandler(ItemFullPathChangedMessage message)
        {
            // Looks up previews by the old path, because the item already reports its new
            // FilePath.
            IEnumerable<CustomImagePreview> previews = mItemsFactory.GetCachedPreviews(message.OldItemPath);
            foreach (CustomImagePreview preview in previews)
            {
                preview.ChangeFilePath(message.Transaction, message.Item.FilePath);
            }
        }

        private void OnRepositoriesMergedMessageHandler(RepositoriesMergedMessage message)
        {
            DirectoryPath sourceDirectoryPath = message.SourceRepository.DirectoryPath;
            DirectoryPath targetDirectoryPath = message.TargetRepository.DirectoryPath;

            // Rewrites the source directory prefix to the target directory on each cached preview
            // found under it.
            IEnumerable<CustomImagePreview> previews = mItemsFactory.GetCachedPreviewsFromDirectory(sourceDirectoryPath, true);
            foreach (CustomImagePreview preview in previews)
            {
                preview.ReplaceDirectoryPath(message.Transaction, sourceDirectoryPath, targetDirectoryPath);
            }
        }

        private void OnRepositoryFullPathChangedMessageHandler(RepositoryFullPathChangedMessage message)
        {
            DirectoryPath oldRepositoryPath = message.OldRepositoryPath;
            DirectoryPath newRepositoryPath = message.Repository.DirectoryPath;

            // Uses the old path from the message, because the repository already reports its new
            // DirectoryPath.
            IEnumerable<CustomImagePreview> previews = mItemsFactory.GetCachedPreviewsFromDirectory(oldRepositoryPath, true);
            foreach (CustomImagePreview preview in previews)
            {
                preview.ReplaceDirectoryPath(message.Transaction, oldRepositoryPath, newRepositoryPath);
            }
        }

        #endregion

        private void OnItemTypeSystemItemTypeExtensionsChangedEventHandler(object sender, SingleValueEventArgs<ItemTypeID> e)
        {
            // Replaces the resolver instead of changing it, so actions that captured the previous
            // one keep a consistent view.
            mTypeResolver = new ItemTypeResolver(mItemTypeSystem);
        }
    }
}
