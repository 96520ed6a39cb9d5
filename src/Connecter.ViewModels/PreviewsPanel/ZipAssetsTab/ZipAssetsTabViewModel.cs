/*
 * A previews-panel tab that, when the selection is a single zip file, opens that archive, turns
 * its file entries that pass the current file-type filter into entry view models, shows them
 * sorted and selects the first one. Starting a session records the selected asset and loads it
 * under an async lock with a fresh cancellation token, and ending a session clears state and
 * cancels. While the tab is enabled, a file-created message for the current asset's path can
 * trigger a delayed refresh on application idle, but only if no entries are shown.
 */
namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.IO.Compression;

    using Model;
    using Services;
    using Connecter.Components.Lightbox;
    using IO;

    using sybelio.Diagnostics;
    using Model.BusinessObjects;
    using Connecter.Components.TileViewer;
    using Connecter.Components.MultiImageViewer;

    /// <summary>
    /// Entries are ZipEntryViewModel instances held in the base class's item collection and shown
    /// through its collection view.
    /// </summary>
    internal class ZipAssetsTabViewModel : AssetsTabPreviewsPanelViewModelBase<ZipEntryViewModel>, IZipAssetsTabViewModel
    {
        /// <summary>
        /// Seconds to wait after a matching file-created message before a refresh is considered on
        /// application idle.
        /// </summary>
        const int IntervalToDelayRefreshInSeconds = 2;

        internal IDispatcherService Dispatcher { get; private set; }
        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        internal IPreviewsProvider PreviewsProvider { get; private set; }
        internal IFileContentService FileContentService { get; private set; }
        internal ILightboxPresenterService LightboxPresenterService { get; private set; }
        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }
        internal IArchivesApplicationService ArchivesApplicationService { get; private set; }
        internal ITileViewerPresenterService TileViewerPresenterService { get; private set; }
        internal IMultiImageViewerPresenterService MultiImageViewerPresenterService { get; private set; }

        /// <summary>
        /// Set at session start when the selection qualifies and reset to null at session end; the
        /// refresh path checks it for null and compares its path before acting.
        /// </summary>
        internal IBaseItem CurrentAsset { get; private set; }

        public ZipAssetsTabViewModel(
            IFileContentService fileContentService,
            IDispatcherService dispatcher,
            IItemTypeSystem itemTypeSystem,
            IPreviewsProvider previewsService,
            ICurrentStateService stateService,
            ILightboxPresenterService lightboxPresenterService,
            IDragDropDataObjectManager dragDropDataObjectManager,
            IArchivesApplicationService archivesApplicationService,
            ITileViewerPresenterService tileViewerPresenterService,
            IMultiImageViewerPresenterService multiImageViewerPresenterService)
            : base(stateService)
        {
            FileContentService = fileContentService;
            Dispatcher = dispatcher;
            ItemTypeSystem = itemTypeSystem;
            PreviewsProvider = previewsService;
            LightboxPresenterService = lightboxPresenterService;
            DragDropDataObjectManager = dragDropDataObjectManager;
            ArchivesApplicationService = archivesApplicationService;
            TileViewerPresenterService = tileViewerPresenterService;
            MultiImageViewerPresenterService = multiImageViewerPresenterService;
            // The view is sorted by this comparer, so the entry selected after a load is the first
            // in sorted order, not in archive order.
            mItemsCollectionView.CustomSort = ZipEntriesComparer.Instance;
            // The filter is built here and rebuilt by the change handler; each load reads
            // whichever filter is current when its entries are enumerated.
            mCurrentAssetsFilter = sybelio.IO.FilesFilter.FromString(ItemTypeSystem.GlobalFileTypesList);
            ItemTypeSystem.GlobalFileTypesListChanged += OnItemTypeSystemGlobalFileTypesListChangedEventHandler;
        }

        protected override string IconID { get { return "FileIconGeometry"; } }

        public override string ToolTip { get { return "Zip Content"; } }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (IsAvailableFor(selectionSnapshot))
            {
                // A fixed relevance of 10 whenever a single zip file is selected.
                return TabViewModelStatus.WithRelevance(10);
            }

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();

            // Paired with the unregistration in OnDisabled, so file-created messages only reach
            // this tab while it is enabled.
            MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            // Disabling also stops any in-flight load or refresh.
            CancelCurrentOperation();
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so cancellation is
        /// swallowed and any other error is logged on a thread-pool task.
        /// </summary>
        protected override async void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);
            try
            {
                if (IsAvailableFor(selectionSnapshot))
                {
                    CurrentAsset = selectionSnapshot.LastSelectedItem;

                    await LoadZipEntriesAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Nothing to do, because this should be an exception that goes unnoticed.
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while loading assets from zip"));
            }
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            CurrentAsset = null;
            IsLoading = false;
            SelectedFile = null;
            ClearItems();
            // Cancelling after the items are cleared means a running load stops at its next token
            // check and does not add entries after this reset.
            CancelCurrentOperation();
            FriendlyStateViewModel.Hide();
        }

        private async Task LoadZipEntriesAsync()
        {
            // No token or lock is taken in this case; the friendly state alone explains the empty
            // tab.
            if (CurrentAsset.IsFileMissingInFS)
            {
                FriendlyStateViewModel.Show(IconID, "Nothing to see here");
                return;
            }

            // Unlike RefreshAssetsAsync, this does not cancel a prior operation; the new source
            // simply replaces the field that CancelCurrentOperation acts on.
            mCancellationTokenSource = new CancellationTokenSource();
            var cancellation = mCancellationTokenSource.Token;

            // The lock serializes initial loads and refreshes; waiting for it observes the token,
            // so a cancelled wait throws OperationCanceledException.
            using (await mOperationsLock.AcquireLockAsync(cancellation))
            {
                await LoadZipEntriesNonLockingAsync(cancellation).ConfigureAwait(false);
            }
        }

        private async Task RefreshAssetsAsync()
        {
            FriendlyStateViewModel.Hide();

            // Cancelling first lets an in-flight load stop and release the lock that this refresh
            // then waits for.
            CancelCurrentOperation();
            mCancellationTokenSource = new CancellationTokenSource();

            var cancellation = mCancellationTokenSource.Token;

            using (await mOperationsLock.AcquireLockAsync(cancellation))
            {
                ClearItems();

                await LoadZipEntriesNonLockingAsync(cancellation).ConfigureAwait(false);
            }
        }

        private async Task LoadZipEntriesNonLockingAsync(CancellationToken cancellation)
        {
            Func<ZipArchive, Task<IEnumerable<ZipEntryViewModel>>> loadEntriesToViewModelsFunc = null;

            IsLoading = true;

            // Starts empty so the catch block can iterate it safely even when the failure happens
            // before any entries are produced.
            IEnumerable<ZipEntryViewModel> loadedFiles = Enumerable.Empty<ZipEntryViewModel>();
            try
            {
                var isFileContentAvailableOnDisk = await FileContentService.IsContentAvailableOnDiskAsync(CurrentAsset.FilePath, cancellation);
                if (isFileContentAvailableOnDisk)
                {
                    // The file content service opens the archive and runs this delegate on it; the
                    // delegate's result becomes loadedFiles.
                    loadEntriesToViewModelsFunc = async (zipArchive) =>
                    {
                        return await LoadEntriesToViewModelsAsync(zipArchive, mCurrentAssetsFilter, cancellation).ConfigureAwait(false);
                    };
                    loadedFiles = await FileContentService.OpenZipArchiveForReadingAsync(CurrentAsset.FilePath, loadEntriesToViewModelsFunc).ConfigureAwait(false);
                }
                else
                {
                    FriendlyStateViewModel.Show(IconID, "The content of the asset is not available on disk");
                }

                // Checked after the archive is read so that a cancelled load adds nothing and its
                // view models are disposed in the catch block.
                cancellation.ThrowIfCancellationRequested();

                if (loadedFiles.Any())
                {
                    foreach (var zipEntryViewModel in loadedFiles)
                    {
                        mItems.Add(zipEntryViewModel);
                    }
                }
                else
                {
                    FriendlyStateViewModel.Show(IconID, "Nothing to see here");
                }

                IsLoading = false;

                var entries = mItems.OfType<ZipEntryViewModel>();
                if (entries.Any())
                {
                    ((ZipEntryViewModel)mItemsCollectionView.GetItemAt(0)).IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                // Disposes the view models built by this attempt, since a failed or cancelled load
                // does not keep them.
                foreach (var loadedFile in loadedFiles)
                {
                    loadedFile.Dispose();
                }

                // Cancellation is silent: IsLoading is left as it is and no error state is shown.
                if (!ex.IsOperationCanceledException())
                {
                    IsLoading = false;
                    Task.Run(() => Log.Error(ex, "Error while reading zip file"));
                    FriendlyStateViewModel.Show("MessageDialogErrorIconGeometry", "Reading asset failed");
                }
            }
        }

        /// <summary>
        /// Walks the entries in archive order, skipping any that are not files or whose name the
        /// filter rejects, and reads each kept entry's data one at a time before wrapping it; the
        /// token is checked before each entry, so a long archive can be abandoned part-way.
        /// </summary>
        private async Task<IEnumerable<ZipEntryViewModel>> LoadEntriesToViewModelsAsync(ZipArchive zipArchive, sybelio.IO.FilesFilter filter, CancellationToken cancellation)
        {
            var loadedFiles = new List<ZipEntryViewModel>();

            foreach (var zipArchiveEntry in zipArchive.Entries)
            {
                cancellation.ThrowIfCancellationRequested();

                if (!zipArchiveEntry.IsFile() || !filter.ContainsFile(zipArchiveEntry.Name))
                    continue;

                var data = await zipArchiveEntry.GetDataAsync(false).ConfigureAwait(false);
                loadedFiles.Add(new ZipEntryViewModel(this, CurrentAsset, zipArchiveEntry.FullName, zipArchiveEntry.Name, data, cancellation));
            }

            return loadedFiles;
        }

        private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
        {
            // True only for exactly one selected item that is a zip file.
            return selectionSnapshot.HasSignleSelectedItemOnly &&
                selectionSnapshot.FirstSelectedItem.IsZipFile();
        }

        private sybelio.IO.FilesFilter mCurrentAssetsFilter;

        /// <summary>
        /// Example: a file is created at the current asset's path, so after a 2-second delay the
        /// idle callback re-checks that the same asset is still current and that no entries are
        /// shown, then starts a refresh whose task is not awaited.
        /// </summary>
        private async void RefreshIfAssetHasFilePath(FilePath filePath)
        {
            // One read of the property, so the null check and the path comparison see the same
            // asset.
            var currentAsset = CurrentAsset;
            if (currentAsset == null || currentAsset.FilePath != filePath)
                return;

            await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds)).ConfigureAwait(false);
            
            Dispatcher.OnApplicationIdle(() =>
            {
                // Read again because the session may have ended or moved to another asset during
                // the delay.
                var asset = CurrentAsset;
                if (asset != null && asset.FilePath == filePath &&
                    mItems.IsEmpty())
                {
                    _ = RefreshAssetsAsync();
                }
            });
        }

        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            RefreshIfAssetHasFilePath(evnt.FilePath);
        }

        void OnItemTypeSystemGlobalFileTypesListChangedEventHandler(object sender, EventArgs e)
        {
            // Only later loads use the new filter; entries already shown are not filtered again.
            mCurrentAssetsFilter = sybelio.IO.FilesFilter.FromString(ItemTypeSystem.GlobalFileTypesList);
        }
    }
}
