/*
 * Shows, as a gallery of thumbnails, the bitmap files that the selected items reference as assets,
 * for selections whose every item has an extension the assets manager supports. A session start
 * reads each selected item's asset metadata, keeps the bitmap assets that exist on disk, generates
 * their thumbnails and adds one view model per bitmap to a sorted collection view. The loaded
 * assets, the shown thumbnail paths, the assets whose own file was missing, and one cancellation
 * token source are shared by the initial load and by every later update. While the tab is enabled,
 * message-bus events about changed assets and file-system changes add, refresh or remove items,
 * deferred to the dispatcher's idle time. Disabling the tab or ending the session cancels pending
 * work and clears all of that state.
 */
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;
using System.Collections.Immutable;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.IO;
using Connecter.Components.Lightbox;

namespace Connecter.ViewModels.PreviewsPanel
{
    /// <summary>
    /// Previews-panel tab listing the external bitmap files of the selected items; it reacts to
    /// asset and file-system events only between OnEnabled and OnDisabled.
    /// </summary>
    class ExternalFilesTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelExternalFIlesTabViewModel
    {
        readonly IMaxAssetsManager mMaxAssetsManager;
        readonly IPreviewsProvider mPreviewsProvider;
        readonly IDispatcherService mDispatcherService;
        readonly PreviewsPanelSettingsViewModel mSettingsViewModel;
        /// <summary>
        /// Built with 0.5 and a callback that copies its flag into IsLoading; Start and Stop
        /// bracket each load run.
        /// </summary>
        readonly DelayedLoadingIndicatorHelper mLoadingHelper;

        /// <summary>
        /// Null when no load is pending. GetOrGenerateCancellation creates it lazily and
        /// CancelCurrentOperations cancels, disposes and clears it, so one cancel stops every load
        /// started since the last reset.
        /// </summary>
        CancellationTokenSource mTokenSource;

        /// <summary>
        /// Owned item view models; ClearItems disposes them before clearing, so anything that drops
        /// the whole list should go through it.
        /// </summary>
        protected readonly ObservableCollectionEx<ExternalFileViewModel> mItems;
        /// <summary>
        /// Wraps mItems with ExternalFilesComparer as the custom sort, so the Items order can
        /// differ from insertion order.
        /// </summary>
        protected ListCollectionView mItemsCollectionView;

        internal IDispatcherService DispatcherService => mDispatcherService;
        internal IMessageMediator MessageMediator { get; private set; }
        internal ILightboxPresenterService LightboxService { get; private set; }

        internal override bool UsesSettings => true;

        protected override string IconID => "PreviewsPanelExternalFilesIconGeometry";

        public override string ToolTip => "External Files";

        public ICollectionView Items => mItemsCollectionView;

        /// <summary>
        /// Pass-through to the settings; OnSettingsViewModelPropertyChangedEventHandler re-raises
        /// changes of this and MaxPreviewsPerRowCount.
        /// </summary>
        public bool UseBreakpoints => mSettingsViewModel.UseBreakpoints;

        public int MaxPreviewsPerRowCount => mSettingsViewModel.MaxPreviewsPerRowCount;

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        /// <summary>
        /// The selected items of the current session; both asset event handlers ignore events whose
        /// containing file is not one of these.
        /// </summary>
        ImmutableArray<IBaseItem> mLoadedAssets = ImmutableArray<IBaseItem>.Empty;
        /// <summary>
        /// Paths of the thumbnails currently shown, kept in step with item adds and removals so
        /// HandleUpdatedBitmapInFS can test a path without scanning mItems.
        /// </summary>
        ImmutableHashSet<FilePath> mLoadedThumbnailPaths = ImmutableHashSet<FilePath>.Empty;

        /// <summary>
        /// Items skipped because their own file was missing at load time; a later FileCreatedInFS
        /// for the same path loads them.
        /// </summary>
        ImmutableArray<IBaseItem> mMissingAssetsThatAreNotLoaded = ImmutableArray<IBaseItem>.Empty;

        public ExternalFilesTabViewModel(IMessageMediator messageMediator, ICurrentStateService stateService, IMaxAssetsManager maxAssetsManager,
            IPreviewsProvider previewsProvider,
            IDispatcherService dispatcherService,
            ILightboxPresenterService lightboxPresenterService,
            PreviewsPanelSettingsViewModel settingsViewModel)
            : base(stateService)
        {
            mMaxAssetsManager = maxAssetsManager;
            mSettingsViewModel = settingsViewModel;
            mPreviewsProvider = previewsProvider;
            mDispatcherService = dispatcherService;

            MessageMediator = messageMediator;
            LightboxService = lightboxPresenterService;

            // Lets the two layout properties above raise change notifications whenever the shared
            // settings change.
            settingsViewModel.PropertyChanged += OnSettingsViewModelPropertyChangedEventHandler;

            mItems = new ObservableCollectionEx<ExternalFileViewModel>();
            mItemsCollectionView = new ListCollectionView(mItems);
            mItemsCollectionView.CustomSort = new ExternalFilesComparer();
            // Turns the view's current item into a PreviewsPanelTabImageSelectionChanged message.
            mItemsCollectionView.CurrentChanged += OnItemsCollectionViewCurrentChangedEventHandler;

            FriendlyStateViewModel = new FriendlyStateViewModel();

            mLoadingHelper = new DelayedLoadingIndicatorHelper(0.5, (isLoading) => { IsLoading = isLoading; });
        }

        /// <summary>
        /// Offers the tab with relevance 40 only when every selected item has a supported
        /// extension; an empty selection also passes, since All over no items is true.
        /// </summary>
        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (CanShowAssets(selectionSnapshot))
            {
                return TabViewModelStatus.WithRelevance(40f);
            }

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();

            // All five handlers live only while enabled; OnDisabled removes the same five, so
            // additions here need a matching removal there.
            MessageBus.RegisterEventHandler<MaxAssetsUpdated>(OnMaxAssetsUpdatedDomainEventHandler);
            MessageBus.RegisterEventHandler<MaxAssetsRemoved>(OnMaxAssetsRemovedDomainEventHandler);

            MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            MessageBus.UnregisterEventHandler<MaxAssetsUpdated>(OnMaxAssetsUpdatedDomainEventHandler);
            MessageBus.UnregisterEventHandler<MaxAssetsRemoved>(OnMaxAssetsRemovedDomainEventHandler);

            MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);

            // Cancels pending loads and clears items so a disabled tab keeps no stale previews.
            CancelCurrentOperations();
        }

        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);

            TryShowExternalFiles(selectionSnapshot);
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            // Ending the session drops items and cancels loads, so the next session starts from
            // empty state.
            CancelCurrentOperations();
        }

        /// <summary>
        /// Walks the collection view rather than mItems, so paths come in sorted order; returns a
        /// new list, not a live view.
        /// </summary>
        internal IEnumerable<FilePath> GetThumbnailPaths()
        {
            var paths = new List<FilePath>();
            foreach (ExternalFileViewModel fileVm in Items)
            {
                paths.Add(fileVm.ThumbnailFilePath);
            }
            return paths;
        }

        /// <summary>
        /// Disposes each view model before clearing, then resets the path set to stay consistent
        /// with the now empty list.
        /// </summary>
        private void ClearItems()
        {
            foreach (var itemVm in mItems)
            {
                itemVm.Dispose();
            }

            mItems.Clear();

            mLoadedThumbnailPaths = ImmutableHashSet<FilePath>.Empty;
        }

        /// <summary>
        /// Cancels before clearing so awaiting loads see the request and stop adding items; nulling
        /// the source makes the next load get a fresh token.
        /// </summary>
        private void CancelCurrentOperations()
        {
            if (mTokenSource != null)
            {
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }

            mLoadingHelper.Stop();

            ClearItems();

            mLoadedAssets = ImmutableArray<IBaseItem>.Empty;

            mMissingAssetsThatAreNotLoaded = ImmutableArray<IBaseItem>.Empty;
        }

        /// <summary>
        /// Returns the same token to every caller until CancelCurrentOperations runs, so the
        /// session load and all event-driven reloads are cancelled together.
        /// </summary>
        private CancellationToken GetOrGenerateCancellation()
        {
            if (mTokenSource == null)
            {
                mTokenSource = new CancellationTokenSource();
            }
            return mTokenSource.Token;
        }

        /// <summary>
        /// The full selection is checked by CanShowAssets, while the loaded list is what
        /// EnumerateSelectedItems(50) yields filtered by extension; nothing starts when that list
        /// is empty.
        /// </summary>
        private void TryShowExternalFiles(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (CanShowAssets(selectionSnapshot))
            {
                mLoadedAssets = EnumerateItemsWithExternalFiles(selectionSnapshot).ToImmutableArray();

                if (mLoadedAssets.Any())
                {
                    ShowExternalFilesForAssets(mLoadedAssets);
                }
            }
        }

        /// <summary>
        /// Async void: every exception is caught inside. Assets are loaded one after another, each
        /// awaited before the next begins.
        /// </summary>
        private async void ShowExternalFilesForAssets(IEnumerable<IBaseItem> assets)
        {
            FriendlyStateViewModel.Hide();

            var cancellation = GetOrGenerateCancellation();

            mLoadingHelper.Start();

            try
            {
                try
                {
                    foreach (var asset in assets)
                    {
                        // A missing file is not loaded now but remembered for
                        // TryLoadExternalFilesFromNewlyCreatedAsset.
                        if (asset.IsFileMissingInFS)
                        {
                            mMissingAssetsThatAreNotLoaded = mMissingAssetsThatAreNotLoaded.Add(asset);
                            continue;
                        }

                        await LoadExternalFilesForAssetAsync(asset, cancellation);
                    }

                    // Reached only if the loop finished without cancellation; a run that produced
                    // no thumbnail shows the empty state instead of a blank gallery.
                    if (this.mItems.Count == 0)
                    {
                        FriendlyStateViewModel.Show("PreviewsPanelGalleryIcon", "Nothing to see here");
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    // Logged from the thread pool so logging does not block the UI thread.
                    Task.Run(() =>
                    {
                        Log.Error(ex, "Error while loading previews");
                    });
                }
            }
            finally
            {
                // On cancellation CancelCurrentOperations has already stopped the indicator, and a
                // newer session may have started it again; stopping here would hide that newer
                // indicator.
                if (!cancellation.IsCancellationRequested)
                {
                    mLoadingHelper.Stop();
                }
            }
        }

        /// <summary>
        /// An unsuccessful read or a file with no asset metadata simply adds nothing; no error is
        /// raised for it.
        /// </summary>
        private async Task LoadExternalFilesForAssetAsync(IBaseItem asset, CancellationToken cancellation)
        {
            var assetMetadata = await mMaxAssetsManager.GetAssetsFromFileAsync(asset.FilePath, cancellation);
            if (assetMetadata.IsSuccessful)
            {
                if (assetMetadata.MaxAssets.AssetsMetadata.Any())
                {
                    await ShowExternalFilesAsync(asset, assetMetadata.MaxAssets.AssetsMetadata, cancellation);
                }
            }
        }

        private async Task ShowExternalFilesAsync(IBaseItem asset, IEnumerable<IMaxAssetMetadata> maxAssetMetadataList, CancellationToken cancellation)
        {
            // Analysis runs over all metadata; only entries whose metadata is a bitmap asset go on
            // to thumbnail generation.
            var analysisResult = await mMaxAssetsManager.AnalyzeMaxAssetsAsync(maxAssetMetadataList, cancellation);

            var bitmapAssetInfoList = analysisResult.MaxAssetMetadataInfoList.Where(a => a.MaxAssetMetadata.IsBitmapAsset());
            if (bitmapAssetInfoList.Any())
            {
                await ShowBitmapsAsync(asset, bitmapAssetInfoList, cancellation);
            }
        }

        /// <summary>
        /// For each bitmap asset: find where it exists on disk, skip it if there is no such path,
        /// otherwise generate a thumbnail and add a view model.
        /// </summary>
        private async Task ShowBitmapsAsync(IBaseItem asset, IEnumerable<MaxAssetMetadataInfo> bitmapAssetInfoList, CancellationToken cancellation)
        {
            foreach (var bitmapAssetInfo in bitmapAssetInfoList)
            {
                var filePath = bitmapAssetInfo.TryGetFilePathWhereAssetExistsInFS();
                if (filePath.IsNotNullOrEmpty())
                {
                    var result = await mPreviewsProvider.GetThumbnailAsync(filePath, cancellation, ThumbnailGenerationFlags.Performance);
                    // Checked after the await so a session ended during thumbnail generation adds
                    // no item to the cleared list.
                    if (cancellation.IsCancellationRequested)
                    {
                        break;
                    }

                    if (result.IsSuccessful)
                    {
                        this.mItems.Add(new ExternalFileViewModel(this, asset, bitmapAssetInfo.MaxAssetMetadata, filePath, result.Image));
                        mLoadedThumbnailPaths = mLoadedThumbnailPaths.Add(filePath);

                        // The first item added is selected and the tab brought forward, so the
                        // panel switches here only once there is something to show.
                        if (mItems.Count == 1)
                        {
                            mItems.First().IsSelected = true;
                            ShowMe();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes a shown thumbnail after its file was created, renamed to or rewritten. Paths
        /// not currently shown are ignored.
        /// </summary>
        private async void HandleUpdatedBitmapInFS(FilePath filePath)
        {
            // Runs on the dispatcher after the delay and repeats the checks, because the session
            // may have ended or the item may have been removed meanwhile.
            async void LoadFromNewlyCreatedAssets()
            {
                if (mLoadedAssets.Any() && mLoadedThumbnailPaths.Contains(filePath))
                {
                    // Finds the item by thumbnail path; only its image is replaced, its metadata
                    // and position stay.
                    var itemVm = mItems.FirstOrDefault(i => i.ThumbnailFilePath == filePath);
                    if (itemVm != null)
                    {
                        var cancellation = GetOrGenerateCancellation();

                        try
                        {
                            var result = await mPreviewsProvider.GetThumbnailAsync(filePath, cancellation, ThumbnailGenerationFlags.Performance);
                            if (result.IsSuccessful)
                            {
                                itemVm.PreviewThumbnail = result.Image;
                            }
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception ex)
                        {
                            Task.Run(() =>
                            {
                                Log.Error(ex, "Error while loading preview");
                            });
                        }
                    }
                }
            }

            if (mLoadedAssets.Any() && mLoadedThumbnailPaths.Contains(filePath))
            {
                // Waits two seconds on the thread pool (no captured context) before queueing the
                // reload for idle time on the dispatcher.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(continueOnCapturedContext: false);
                mDispatcherService.OnApplicationIdleAsync(LoadFromNewlyCreatedAssets);
            }
        }

        /// <summary>
        /// Loads assets that were skipped because their own file was missing, once a file appears
        /// at that path.
        /// </summary>
        private async void TryLoadExternalFilesFromNewlyCreatedAsset(FilePath filePath)
        {
            async void LoadFromNewlyCreatedAsset()
            {
                if (mMissingAssetsThatAreNotLoaded.Any() && mMissingAssetsThatAreNotLoaded.Any(i => i.FilePath == filePath))
                {
                    var cancellation = GetOrGenerateCancellation();

                    try
                    {
                        // Removing from the field inside the loop does not disturb it, because the
                        // query enumerates the array value captured when Where was called.
                        // Removing before loading keeps a repeated create event from loading the
                        // same asset again.
                        foreach (var asset in mMissingAssetsThatAreNotLoaded.Where(a => a.FilePath == filePath))
                        {
                            mMissingAssetsThatAreNotLoaded = mMissingAssetsThatAreNotLoaded.Remove(asset);

                            await LoadExternalFilesForAssetAsync(asset, cancellation);
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        Task.Run(() =>
                        {
                            Log.Error(ex, "Error while loading preview");
                        });
                    }
                }
            }

            if (mMissingAssetsThatAreNotLoaded.Any() && mMissingAssetsThatAreNotLoaded.Any(i => i.FilePath == filePath))
            {
                // Same two-second wait and idle-time dispatch as HandleUpdatedBitmapInFS, with the
                // checks repeated in the local function.
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(continueOnCapturedContext: false);
                mDispatcherService.OnApplicationIdleAsync(LoadFromNewlyCreatedAsset);
            }
        }

        private bool CanShowAssets(ItemsSelectionSnapshot selectionSnapshot)
        {
            return selectionSnapshot.EnumerateAllSelectedItems().All(v => mMaxAssetsManager.SupportsExtension(v.Extension));
        }

        private IEnumerable<IBaseItem> EnumerateItemsWithExternalFiles(ItemsSelectionSnapshot selectionSnapshot)
        {
            // Only items with a supported extension are kept.
            return selectionSnapshot.EnumerateSelectedItems(50).Where(i => mMaxAssetsManager.SupportsExtension(i.Extension));
        }

        private void OnItemsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
        {
            // A null current item, such as after the list is cleared, publishes a null selection
            // so listeners can drop their preview.
            if (mItemsCollectionView.CurrentItem != null)
            {
                var selItemVm = (ExternalFileViewModel)mItemsCollectionView.CurrentItem;
                MessageBus.PublishEvent(new PreviewsPanelTabImageSelectionChanged(this, selItemVm));
            }
            else
            {
                MessageBus.PublishEvent(new PreviewsPanelTabImageSelectionChanged(this, null));
            }
        }

        private void OnSettingsViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only these two names are forwarded; other settings changes do not concern this tab.
            if (e.PropertyName == nameof(PreviewsPanelSettingsViewModel.UseBreakpoints) ||
                e.PropertyName == nameof(PreviewsPanelSettingsViewModel.MaxPreviewsPerRowCount))
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Reconciles shown items with updated asset metadata of a loaded item's file. Items are
        /// matched by metadata Guid: with a path on disk and a successful thumbnail an unknown Guid
        /// gets a new item and a known one has its path and image replaced; otherwise a known item
        /// is removed.
        /// </summary>
        private void OnMaxAssetsUpdatedDomainEventHandler(MaxAssetsUpdated evnt)
        {
            if (mLoadedAssets.Any(i => i.FilePath == evnt.MaxFileAssets.ContainigFilePath))
            {
                // Deferred to idle time on the dispatcher; the asset lookup is repeated inside
                // because the session may have changed before it runs.
                Action action = async () =>
                {
                    var asset = mLoadedAssets.FirstOrDefault(i => i.FilePath == evnt.MaxFileAssets.ContainigFilePath);
                    if (asset != null)
                    {
                        var cancellation = GetOrGenerateCancellation();

                        try
                        {
                            var bitmapAssetsMetadata = evnt.AffectedAssetsMetadata.Where(a => a.IsBitmapAsset()).ToArray();
                            var analysisResult = await mMaxAssetsManager.AnalyzeMaxAssetsAsync(bitmapAssetsMetadata, cancellation);

                            foreach (var bitmapAssetInfo in analysisResult.MaxAssetMetadataInfoList)
                            {
                                var filePath = bitmapAssetInfo.TryGetFilePathWhereAssetExistsInFS();
                                var itemVm = mItems.FirstOrDefault(i => i.AssetsMetadata.Guid == bitmapAssetInfo.MaxAssetMetadata.Guid);

                                if (filePath.IsNotNullOrEmpty())
                                {
                                    var result = await mPreviewsProvider.GetThumbnailAsync(filePath, cancellation, ThumbnailGenerationFlags.Performance);
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        break;
                                    }

                                    if (result.IsSuccessful)
                                    {
                                        if (itemVm == null)
                                        {
                                            mItems.Add(new ExternalFileViewModel(this, asset, bitmapAssetInfo.MaxAssetMetadata, filePath, result.Image));
                                            mLoadedThumbnailPaths = mLoadedThumbnailPaths.Add(filePath);

                                            if (mItems.Count == 1)
                                            {
                                                mItems.First().IsSelected = true;
                                                ShowMe();
                                            }
                                        }
                                        else
                                        {
                                            // Swaps the old path for the new one in the set, e.g.
                                            // a Guid moving from a.png to b.png leaves b.png in
                                            // the set and not a.png.
                                            mLoadedThumbnailPaths = mLoadedThumbnailPaths.Remove(itemVm.ThumbnailFilePath);
                                            mLoadedThumbnailPaths = mLoadedThumbnailPaths.Add(filePath);
                                            itemVm.ThumbnailFilePath = filePath;
                                            itemVm.PreviewThumbnail = result.Image;
                                        }
                                    }
                                    else if (itemVm != null)
                                    {
                                        mItems.Remove(itemVm);
                                    }
                                }
                                else if (itemVm != null)
                                {
                                    mItems.Remove(itemVm);
                                }
                            }

                            // Hides the tab when the update removed every item.
                            if (mItems.Count == 0)
                            {
                                HideMe();
                            }
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception) { }
                    }
                };
                mDispatcherService.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Removes the items whose metadata Guid is among the removed assets, together with their
        /// paths, then repairs selection or hides the tab.
        /// </summary>
        private void OnMaxAssetsRemovedDomainEventHandler(MaxAssetsRemoved evnt)
        {
            if (mLoadedAssets.Any(i => i.FilePath == evnt.MaxFileAssets.ContainigFilePath))
            {
                Action action = () =>
                {
                    var asset = mLoadedAssets.FirstOrDefault(i => i.FilePath == evnt.MaxFileAssets.ContainigFilePath);
                    if (asset != null)
                    {
                        foreach (var bitmapAssetMetadata in evnt.AffectedAssetsMetadata)
                        {
                            var itemVm = mItems.FirstOrDefault(i => i.AssetsMetadata.Guid == bitmapAssetMetadata.Guid);
                            if (itemVm != null)
                            {
                                mItems.Remove(itemVm);
                                mLoadedThumbnailPaths = mLoadedThumbnailPaths.Remove(itemVm.ThumbnailFilePath);
                            }
                        }

                        if (mItems.Any())
                        {
                            // Keeps one item selected when the selected one was removed, by
                            // selecting the first remaining.
                            if (!mItems.Any(i => i.IsSelected))
                            {
                                mItems.First().IsSelected = true;
                            }
                        }
                        else
                        {
                            HideMe();
                        }
                    }
                };
                mDispatcherService.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// A new file can be a shown thumbnail and a skipped asset's file at once, so both handlers
        /// are tried; each ignores paths that do not concern it.
        /// </summary>
        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            HandleUpdatedBitmapInFS(evnt.FilePath);
            TryLoadExternalFilesFromNewlyCreatedAsset(evnt.FilePath);
        }

        private void OnItemRenamedInFSDomainEventHandler(FileRenamedInFS evnt)
        {
            // Only the new path is checked; a thumbnail whose path matches the new name is
            // refreshed.
            HandleUpdatedBitmapInFS(evnt.NewFilePath);
        }

        private void OnItemLastWriteTimeChangedDomainEventHandler(FileLastWriteTimeChangedInFS evnt)
        {
            // A rewrite of a shown bitmap regenerates its thumbnail.
            HandleUpdatedBitmapInFS(evnt.FilePath);
        }
    }
}
