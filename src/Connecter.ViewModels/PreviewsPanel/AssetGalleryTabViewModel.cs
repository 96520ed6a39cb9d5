/*
 * Builds a gallery of preview thumbnails for up to 50 selected items and keeps it current while a
 * session runs. OnStartSession captures the selection into Assets, and ShowPreviewForAssets then
 * loads each asset's previews. Each (asset, preview) pair becomes an AssetPreviewViewModel in
 * mItems, shown through a sorted ListCollectionView. Bus events for custom previews, preview
 * ordering and file system changes add, remove, re-sort or refresh these view models, while the
 * tab is enabled. A shared cancellation source and an async lock coordinate the loads, and
 * CancelCurrentOperations (run on disable and session end) cancels work and empties both Assets
 * and mItems.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Data;

    using Connecter.Components.Lightbox;
    using Connecter.IO;
    using Connecter.Messaging;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Services;
    using Connecter.Threading;

    using sybelio.Collections;
    using sybelio.ComponentModel;
    using sybelio.Diagnostics;

    internal class AssetGalleryTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelGalleryTabViewModel
    {
        /// <summary>
        /// Given to DelayedLoadingIndicatorHelper along with a callback, which is the only place
        /// IsLoading is set from.
        /// </summary>
        private const double LoadingDelayInSeconds = 0.5;
        /// <summary>
        /// File system handlers wait this long before they re-check the file and touch any
        /// thumbnails.
        /// </summary>
        private const double IntervalToDelayRefreshInSeconds = 2.0;

        /// <summary>
        /// Serializes ShowPreviewForAssets with the two file-refresh lambdas so they do not change
        /// mItems at the same time; the custom-preview handlers do not take it.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();

        internal readonly IItemTypeSystem mItemTypeSystem;
        internal readonly IMessageMediator mMessageMediator;
        internal readonly IDispatcherService mDispatcherService;
        internal readonly IItemPreviewsManager mItemPreviewsManager;
        internal readonly ILightboxPresenterService mLightboxService;

        private readonly PreviewsPanelSettingsViewModel mSettingsViewModel;
        private readonly DelayedLoadingIndicatorHelper mLoadingHelper;

        /// <summary>
        /// Created lazily by GetOrCreateCancellation and shared by every load until
        /// CancelCurrentOperations cancels, disposes and nulls it; the next load then gets a new
        /// source.
        /// </summary>
        private CancellationTokenSource mTokenSource;
        private AssetPreviewViewModel mSelectedPreview;

        /// <summary>
        /// Holds the view models this class creates; ClearItems disposes them before clearing, so
        /// the collection owns them.
        /// </summary>
        protected readonly ObservableCollectionEx<AssetPreviewViewModel> mItems;
        protected ListCollectionView mItemsCollectionView;

        #region Properties

        private AssetPreviewViewModel SelectedPreview
        {
            get => mSelectedPreview;
            set
            {
                // Comparing references keeps a repeat assignment of the same view model from
                // publishing a second selection event.
                if (object.ReferenceEquals(mSelectedPreview, value))
                    return;

                mSelectedPreview = value;

                MessageBus.PublishEvent(new PreviewsPanelTabImageSelectionChanged(this, mSelectedPreview));
            }
        }

        /// <summary>
        /// Positions in this array double as each preview view model's ordering priority, so one
        /// asset's previews share one value.
        /// </summary>
        internal ImmutableArray<IBaseItem> Assets { get; private set; }

        internal override bool UsesSettings => true;

        protected override string IconID => "PreviewsPanelGalleryIcon";

        public override string ToolTip => "Multi-selection Preview";

        public ICollectionView Items => mItemsCollectionView;

        public bool UseBreakpoints => mSettingsViewModel.UseBreakpoints;

        public int MaxPreviewsPerRowCount => mSettingsViewModel.MaxPreviewsPerRowCount;

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        #endregion

        public AssetGalleryTabViewModel(
            IItemTypeSystem itemTypeSystem,
            IMessageMediator messageMediator,
            ILightboxPresenterService lightboxPresenterService,
            IDispatcherService dispatcherService,
            ICurrentStateService stateService,
            IItemPreviewsManager itemPreviewsManager,
            PreviewsPanelSettingsViewModel settingsViewModel)
            : base(stateService)
        {
            mItemTypeSystem = itemTypeSystem;
            mMessageMediator = messageMediator;
            mLightboxService = lightboxPresenterService;
            mDispatcherService = dispatcherService;
            mItemPreviewsManager = itemPreviewsManager;
            mSettingsViewModel = settingsViewModel;
            Assets = ImmutableArray<IBaseItem>.Empty;
            mItems = new ObservableCollectionEx<AssetPreviewViewModel>();
            // Items arrive asynchronously and in no fixed order, so the view sorts them with
            // CustomSort rather than relying on insertion order.
            mItemsCollectionView = new ListCollectionView(mItems);
            mItemsCollectionView.CustomSort = new AssetPreviewViewModelComparer();
            FriendlyStateViewModel = new FriendlyStateViewModel();

            // Keeps SelectedPreview in step with the view's current item.
            mItemsCollectionView.CurrentChanged += OnItemsCollectionViewCurrentChangedEventHandler;
            settingsViewModel.PropertyChanged += OnSettingsViewModelPropertyChangedEventHandler;

            mLoadingHelper = new DelayedLoadingIndicatorHelper(
                LoadingDelayInSeconds,
                isLoading =>
                {
                    IsLoading = isLoading;
                });
        }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // Any selected stack makes the tab available at relevance 70, whatever the selected
            // items hold.
            if (selectionSnapshot.SelectedStacks.Any() || ShouldShowForItems(selectionSnapshot.SelectedItems))
                return TabViewModelStatus.WithRelevance(70);
            else
                return TabViewModelStatus.NotAvailabe;
        }

        /// <summary>
        /// Example: no items gives false; two items give true whatever their previews; one item
        /// with 1 image preview gives false, and one with 3 gives true.
        /// </summary>
        private bool ShouldShowForItems(IReadOnlyList<ItemSupplyResult> selectedItems)
        {
            if (selectedItems.Count <= 0)
                return false;

            if (selectedItems.Count > 1)
                return true;

            return selectedItems.First().Result.ImagePreviewsCount > 1;
        }

        protected override void OnEnabled()
        {
            // These handlers are live only while the tab is enabled; OnDisabled removes the same
            // six.
            MessageBus.RegisterEventHandler<CustomPreviewsAdded>(OnCustomPreviewsAddedDomainEventHandler);
            MessageBus.RegisterEventHandler<CustomPreviewsRemoved>(OnCustomPreviewsRemovedDomainEventHandler);

            MessageBus.RegisterEventHandler<ItemPreviewsOrderingChanged>(OnItemPreviewsOrderingChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            MessageBus.UnregisterEventHandler<CustomPreviewsAdded>(OnCustomPreviewsAddedDomainEventHandler);
            MessageBus.UnregisterEventHandler<CustomPreviewsRemoved>(OnCustomPreviewsRemovedDomainEventHandler);

            MessageBus.UnregisterEventHandler<ItemPreviewsOrderingChanged>(OnItemPreviewsOrderingChangedDomainEventHandler);

            MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);

            // Cancelling also clears Assets, so dispatcher callbacks already queued by these
            // handlers fail their Assets re-check and do nothing.
            CancelCurrentOperations();
        }

        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);

            ShowPreviewsForSelection(selectionSnapshot);
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            CancelCurrentOperations();
        }

        private void ClearItems()
        {
            // Each view model is disposed before the collection drops its reference.
            foreach (var item in mItems)
            {
                item.Dispose();
            }

            mItems.Clear();
        }

        private CancellationToken GetOrCreateCancellation()
        {
            if (mTokenSource == null)
                mTokenSource = new CancellationTokenSource();

            return mTokenSource.Token;
        }

        private void CancelCurrentOperations()
        {
            if (mTokenSource != null)
            {
                // Cancel comes before Dispose so awaiting loads observe the cancellation; nulling
                // the field makes the next GetOrCreateCancellation build a fresh source.
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }

            mLoadingHelper.Stop();
            ClearItems();
            // Emptying Assets is what the queued handlers and the refresh lambdas test against
            // after their delays.
            Assets = Assets.Clear();
        }

        #region Private Methods

        private void ShowPreviewsForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // The argument 50 caps how many selected items are enumerated into the gallery.
            Assets = selectionSnapshot.EnumerateSelectedItems(50).ToImmutableArray();

            ShowPreviewForAssets();
        }

        /// <summary>
        /// Async void, so the caller does not wait; every exception is caught inside. The lock
        /// makes a new load wait until a cancelled previous one has unwound.
        /// </summary>
        private async void ShowPreviewForAssets()
        {
            using (await mOperationsLock.AcquireLockAsync())
            {
                // Any earlier empty-state message is hidden here and shown again only if this pass
                // adds no previews.
                FriendlyStateViewModel.Hide();

                // One token covers the whole loop, so a single cancellation stops every remaining
                // asset.
                var cancellation = GetOrCreateCancellation();
                mLoadingHelper.Start();

                try
                {
                    for (var assetIndex = 0; assetIndex < Assets.Length; assetIndex++)
                    {
                        var asset = Assets[assetIndex];

                        // Only an asset with no image previews whose previews are not fully loaded
                        // is loaded from disk; ImagePreviewsCount is then read again below.
                        if (asset.ImagePreviewsCount == 0 && asset.PreviewsState.IsNotFullyLoaded())
                        {
                            //load the asset from disk to be able to get the previews
                            await mItemPreviewsManager.LoadItemPreviewsAsync(asset, NativePreviewLoadOptions.Initialize, cancellation);
                        }

                        if (asset.ImagePreviewsCount > 0)
                        {
                            // The asset's index in Assets is passed as its ordering priority, so
                            // the sort can group previews by their asset.
                            await LoadPreviewsAsync(asset, asset.GetPreviews(), assetIndex, cancellation);

                            if (mItems.Count > 0)
                            {
                                // Run after every asset so a preview is selected as soon as the
                                // first asset's thumbnails are in, not only at the end.
                                SelectItemIfSelectionIsEmpty();
                            }

                            // The tab brings itself forward once two previews exist, for example
                            // one asset with two previews or two assets with one each.
                            if (IsAvailable == false && mItems.Count >= 2)
                            {
                                ShowMeIfNotAvailable();
                            }
                        }
                    }

                    if (mItems.Count == 0)
                    {
                        FriendlyStateViewModel.Show(IconID, "Nothing to see here");
                    }
                }
                catch (OperationCanceledException)
                {
                    //skip
                }
                catch (Exception ex)
                {
                    // The error is logged on the thread pool and not awaited.
                    Task.Run(() => Log.Error(ex, "Error while loading previews"));
                }
                finally
                {
                    // After a cancellation the indicator was already stopped by
                    // CancelCurrentOperations, so Stop is called here only for a completed or
                    // failed run.
                    if (cancellation.IsCancellationRequested == false)
                        mLoadingHelper.Stop();
                }
            }
        }

        /// <summary>
        /// Works in two phases: fetch every thumbnail first, then add the view models one by one
        /// when the dispatcher is idle. ConfigureAwait(false) lets the fetches continue off the UI
        /// thread; mItems itself is changed only inside the dispatcher callbacks.
        /// </summary>
        private async Task LoadPreviewsAsync(IBaseItem asset, IEnumerable<IItemPreview> previews, int assetOrderingPriority, CancellationToken cancellation)
        {
            var result = new List<Tuple<IItemPreview, System.Windows.Media.Imaging.BitmapSource>>();

            foreach (var preview in previews)
            {
                var imageResult = await mItemPreviewsManager.GetPreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);
                result.Add(Tuple.Create(preview, imageResult.Image));
            }

            // Checked between the phases so a session cancelled during the fetches adds no view
            // models.
            if (cancellation.IsCancellationRequested)
                return;

            foreach (var element in result)
            {
                await mDispatcherService.OnSystemIdleAsync(() =>
                {
                    mItems.Add(new AssetPreviewViewModel(this, asset, element.Item1, element.Item2, assetOrderingPriority));
                }, cancellation).ConfigureAwait(false);
            }
        }

        private void SelectItemIfSelectionIsEmpty()
        {
            // if no item is selected
            if (mItems.Count > 0)
            {
                if (mItems.Any(vm => vm.IsSelected) == false)
                {
                    // Takes the first item in the sorted view, not in mItems, so the default
                    // selection follows display order.
                    if (mItemsCollectionView.GetItemAt(0) is AssetPreviewViewModel itemVm)
                    {
                        itemVm.IsSelected = true;
                        SelectedPreview = itemVm;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the path against every preview of every shown asset, waits, then re-checks under
        /// the lock on the dispatcher, since Assets may have changed during the delay. Only a
        /// successful thumbnail replaces the image; failures and exceptions leave the old one in
        /// place.
        /// </summary>
        private async void RefreshBitmapForChangedFile(FilePath filePath)
        {
            if (Assets.Any(i => i.GetPreviews().Any(p => p.FilePath == filePath)))
            {
                await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds)).ConfigureAwait(false);
                await mDispatcherService.OnApplicationIdleAsync(async () =>
                {
                    using (await mOperationsLock.AcquireLockAsync())
                    {
                        if (Assets.Any(i => i.GetPreviews().Any(p => p.FilePath == filePath)))
                        {
                            // The shared token lets CancelCurrentOperations stop a refresh in
                            // progress.
                            var cancellation = GetOrCreateCancellation();

                            try
                            {
                                var previews = mItems.Where(i => i.Preview.FilePath == filePath).ToArray();
                                foreach (var preview in previews)
                                {
                                    var thumbnail = await mItemPreviewsManager.GetPreviewThumbnailAsync(preview.Preview, cancellation);
                                    if (thumbnail.IsSuccessful)
                                    {
                                        preview.PreviewThumbnail = thumbnail.Image;
                                    }
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                //skip
                            }
                            catch (Exception)
                            {
                                //skip
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Matches the asset's own file path, not a preview's, and adds a native preview view model
        /// for each matching asset that has a native preview but no such view model yet.
        /// </summary>
        private async void ReloadPreviewsForCreatedItem(FilePath filePath)
        {
            if (Assets.Any(i => i.FilePath == filePath))
            {
                await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds)).ConfigureAwait(false);
                await mDispatcherService.OnApplicationIdleAsync(async () =>
                {
                    using (await mOperationsLock.AcquireLockAsync())
                    {
                        if (Assets.Any(i => i.FilePath == filePath))
                        {
                            var cancellation = GetOrCreateCancellation();

                            try
                            {
                                var nativePreviewHasChanged = false;

                                var items = Assets.Where(i => i.FilePath == filePath).ToArray();
                                foreach (var item in items)
                                {
                                    // Skipping an asset that already has a native preview view
                                    // model prevents duplicates when the file event arrives more
                                    // than once.
                                    var vm = mItems.FirstOrDefault(p => p.Asset == item && p.Preview is INativeImagePreview);
                                    if (vm == null && item.NativePreview != null)
                                    {
                                        var thumbnail = await mItemPreviewsManager.GetPreviewThumbnailAsync(item.NativePreview, cancellation);
                                        if (thumbnail.IsSuccessful)
                                        {
                                            // Assets.IndexOf gives the same ordering priority the
                                            // initial load used for this asset.
                                            mItems.Add(new AssetPreviewViewModel(this, item, item.NativePreview, thumbnail.Image, Assets.IndexOf(item)));
                                            nativePreviewHasChanged = true;
                                        }
                                    }
                                }

                                if (nativePreviewHasChanged)
                                {
                                    // Unlike the initial load, a single added preview is enough to
                                    // bring the tab forward here.
                                    ShowMeIfNotAvailable();
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                //skip
                            }
                            catch (Exception)
                            {
                                //skip
                            }
                        }
                    }
                });
            }
        }

        private void ShowMeIfNotAvailable()
        {
            if (IsAvailable == false)
            {
                // Selecting first means the tab appears with a preview already chosen.
                SelectItemIfSelectionIsEmpty();
                ShowMe();
            }
        }

        #endregion

        #region Domain Event Handlers

        private void OnItemsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
        {
            // CurrentItem is null when the view is empty or its position is outside the items,
            // which clears the selection.
            if (mItemsCollectionView.CurrentItem != null)
            {
                SelectedPreview = (AssetPreviewViewModel)mItemsCollectionView.CurrentItem;
            }
            else
            {
                SelectedPreview = null;
            }
        }

        private void OnCustomPreviewsAddedDomainEventHandler(CustomPreviewsAdded evnt)
        {
            // The index is taken once, before dispatch, and reused even though Contains is
            // re-checked in the lambda.
            var assetIndex = Assets.IndexOf(evnt.Item);
            if (assetIndex >= 0)
            {
                mDispatcherService.OnApplicationIdle(() =>
                {
                    if (Assets.Contains(evnt.Item))
                    {
                        var cancellation = GetOrCreateCancellation();
                        // LoadPreviewsAsync runs here without the operations lock; once it
                        // completes, the tab is shown if it is not already available.
                        LoadPreviewsAsync(evnt.Item, evnt.Previews, assetIndex, cancellation)
                            .CaptureContext()
                            .WhenDone(() =>
                            {
                                ShowMeIfNotAvailable();
                            });
                    }
                });
            }
        }

        private void OnCustomPreviewsRemovedDomainEventHandler(CustomPreviewsRemoved evnt)
        {
            if (Assets.Contains(evnt.Item))
            {
                mDispatcherService.BeginInvoke(() =>
                {
                    if (Assets.Contains(evnt.Item))
                    {
                        // Matches removed previews by instance against each view model's Preview.
                        var vms = mItems.Where(i => evnt.Previews.Contains(i.Preview)).ToArray();

                        var selectionChange = false;
                        foreach (var vm in vms)
                        {
                            // Clearing IsSelected first records whether the selection went away,
                            // which decides below whether a new one is picked.
                            if (vm.IsSelected)
                            {
                                vm.IsSelected = false;
                                selectionChange = true;
                            }

                            mItems.Remove(vm);
                        }

                        // Example: three previews minus two leaves one, so the tab hides; that
                        // remaining one is selected if the removed set held the selection.
                        if (mItems.Count < 2)
                        {
                            HideMe();
                        }

                        if (mItems.Count == 0)
                        {
                            SelectedPreview = null;
                        }
                        else
                        {
                            if (selectionChange)
                            {
                                SelectItemIfSelectionIsEmpty();
                            }
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnItemPreviewsOrderingChangedDomainEventHandler(ItemPreviewsOrderingChanged evnt)
        {
            if (Assets.Contains(evnt.Item))
            {
                mDispatcherService.BeginInvoke(() =>
                {
                    if (Assets.Contains(evnt.Item))
                    {
                        // Refresh re-applies CustomSort so the new preview ordering shows up.
                        mItemsCollectionView.Refresh();
                    }
                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            // A created file may be a preview file or the asset's own file, so both paths run,
            // each testing its own match.
            RefreshBitmapForChangedFile(evnt.FilePath);
            ReloadPreviewsForCreatedItem(evnt.FilePath);
        }

        private void OnItemRenamedInFSDomainEventHandler(FileRenamedInFS evnt)
        {
            // Only the new path is checked, since previews are matched by their current file path.
            RefreshBitmapForChangedFile(evnt.NewFilePath);
        }

        private void OnItemLastWriteTimeChangedDomainEventHandler(FileLastWriteTimeChangedInFS evnt)
        {
            RefreshBitmapForChangedFile(evnt.FilePath);
        }
        #endregion

        private void OnSettingsViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // The settings are re-raised under the same property names, because UseBreakpoints and
            // MaxPreviewsPerRowCount here just read through to the settings view model.
            if (e.PropertyName == nameof(PreviewsPanelSettingsViewModel.UseBreakpoints))
            {
                OnPropertyChanged(e.PropertyName);
            }

            if (e.PropertyName == nameof(PreviewsPanelSettingsViewModel.MaxPreviewsPerRowCount))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }
    }
}
