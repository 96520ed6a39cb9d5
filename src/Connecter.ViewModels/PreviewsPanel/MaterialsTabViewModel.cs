/*
 * Shows the materials of one selected mat file as a list of MaterialViewModel items, bound through
 * a ListCollectionView over an observable collection. A load starts when a session begins with
 * exactly one mat-file item selected, or when the view is forced to refresh. Every load goes
 * through LoadMaterials: it cancels the previous load's token source, asks MatFilesManager for the
 * file's materials, and passes the result to a callback that fills the collection. Domain events
 * for materials added to or deleted from the current file path, and availability changes of the
 * manager, are queued on the dispatcher and lead to a refresh that keeps the selection. Ending the
 * session or disabling the tab clears CurrentAsset, cancels the running load and disposes all item
 * view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;
using System.Threading.Tasks;
using System.Threading;
using Connecter.ViewModels.PreviewsPanel.MaterialsTab;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;
using System.Windows.Threading;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialsTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelMaterialsTabViewModel, IContextMenuSupportingViewModel
    {
        #region Private members

        /// <summary>
        /// Delay in seconds passed to DelayedLoadingIndicatorHelper, which sets IsLoading through
        /// the callback given in the constructor.
        /// </summary>
        private const double LoadingDelayInSeconds = 0.5;

        private readonly IDispatcherService mDispatcherService;
        private readonly DelayedLoadingIndicatorHelper mLoadingHelper; 
        
        /// <summary>
        /// Token source of the most recent load. Each new load replaces it, and only
        /// CancelCurrentOperation sets it back to null, so it can still be non-null after a load
        /// has finished.
        /// </summary>
        private CancellationTokenSource mTokenSource;

        /// <summary>
        /// Backing list for Materials. Item Index values are kept equal to list positions after
        /// removals (see AdjustIndices).
        /// </summary>
        protected readonly ObservableCollectionEx<MaterialViewModel> mMaterials;
        protected ListCollectionView mMaterialsCollectionView;

        private MaterialsTabContextMenuViewModel mContextMenuViewModel;

        #endregion // Private members
                
        #region Services

        internal IMessageDialog MessageDialog { get; private set; }
        internal ITextInputDialog TextInputDialog { get; private set; }
        internal IMatFilesManager MatFilesManager { get; private set; }
        internal IPopupNotificationsQueue PopupNotificationQueue { get; private set; }
        internal IDragDropDataObjectManager DragDropObjectManager { get; private set; }
        internal IMatFilesDragDropObjectManager MatFilesDragDropObjectManager { get; private set; }

        #endregion // Services

        #region Assets

        /// <summary>
        /// The mat file whose materials are shown, or null when none is shown. The event handlers
        /// check it both before and after their work is dispatched.
        /// </summary>
        internal IBaseItem CurrentAsset { get; private set; }

        #endregion // Assets

        #region Context values

        protected override string IconID
        {
            get { return "PreviewsPanelMaterialsIconGeometry"; }
        }

        public override string ToolTip
        {
            get { return "Material Library Previews"; }
        }

        public ICollectionView Materials
        {
            get { return mMaterialsCollectionView; }
        }

        internal IEnumerable<MaterialViewModel> MaterialsInternal
        {
            get { return mMaterials; }
        }
                        
        public ObservableCollectionEx<MaterialViewModel> SelectedMaterials { get; private set; }

        ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

        public MaterialsTabContextMenuViewModel ContextMenuViewModel
        {
            get
            {
                // Created lazily on first access and then reused for the tab's lifetime.
                if (mContextMenuViewModel == null)
                {
                    mContextMenuViewModel = new MaterialsTabContextMenuViewModel(this);
                }

                return mContextMenuViewModel;
            }
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        #endregion // Context values
                
        #region Constructor

        public MaterialsTabViewModel(IMessageDialog messageDialog, ITextInputDialog textInputDialog, IDispatcherService dispatcherService,
            ICurrentStateService stateService, IMatFilesManager matFilesManager, IDragDropDataObjectManager dragDropObjectManager,
            IPopupNotificationsQueue popupNotificationsQueue, IMatFilesDragDropObjectManager matFilesDragDropObjectManager) : base(stateService)
        {
            MessageDialog = messageDialog;
            TextInputDialog = textInputDialog;
            mDispatcherService = dispatcherService;
            MatFilesManager = matFilesManager;
            DragDropObjectManager = dragDropObjectManager;
            PopupNotificationQueue = popupNotificationsQueue;
            MatFilesDragDropObjectManager = matFilesDragDropObjectManager;

            FriendlyStateViewModel = new FriendlyStateViewModel();

            mMaterials = new ObservableCollectionEx<MaterialViewModel>();
            mMaterialsCollectionView = new ListCollectionView(mMaterials);

            SelectedMaterials = new ObservableCollectionEx<MaterialViewModel>();

            // The helper reports loading state changes only through this callback, which writes
            // IsLoading.
            mLoadingHelper = new DelayedLoadingIndicatorHelper(LoadingDelayInSeconds, isLoading => IsLoading = isLoading);
        }

        #endregion // Constructor
        
        #region Overrides

        public override PreviewsPanelInitResult Initialize()
        {
            // The handler does nothing while CurrentAsset is null, so availability changes between
            // sessions have no effect.
            MatFilesManager.AvailabilityChanged += OnMatFilesManagerAvailabilityChangedEEventHandler;
            return PreviewsPanelInitResult.Keep;
        }

        public bool OnKeyDown(KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+V does not paste. Returning true
            // marks the key as handled.
            if (e.Key == Key.V && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                // It is a Ctrl+V
                var pasteMaterialsAction = new PasteMaterialsAction(this);
                pasteMaterialsAction.Execute();
                return true;
            }

            return false;
        }

        internal void ForceRefreshView()
        {
            // Currently this is also a work-around for the Listview styling issue where
            // styling does not get applied in time unless it is forced like this!
            if (CurrentAsset != null)
            {
                // Clear friendly message
                FriendlyStateViewModel.Hide();

                // Clears first, then reloads with the cache ignored, so the list is rebuilt from
                // fresh data. Nothing happens when no asset is shown.
                ClearMaterials();
                LoadMaterialsFromAsset(CurrentAsset, true);
            }
        }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (IsAvailableFor(selectionSnapshot))
            {
                // Offered with relevance 50 only when a single mat-file item is selected. Any
                // other selection makes the tab unavailable.
                return TabViewModelStatus.WithRelevance(50f);
            }

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnEnabled()
        {            
            // Events this tab raised itself, e.g. through paste, are delivered too, so its own
            // changes refresh the list.
            MessageBus.RegisterEventHandler<MaterialsAddedToMatFile>(OnMaterialsAddedToMatFileDomainEventHandler, EventRegistrationOptions.None);
            // Both handlers are removed again in OnDisabled.
            MessageBus.RegisterEventHandler<MaterialsDeletedInMatFile>(OnMaterialsDeletedFromMatFileDomainEventHandler, EventRegistrationOptions.None);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            MessageBus.UnregisterEventHandler<MaterialsAddedToMatFile>(OnMaterialsAddedToMatFileDomainEventHandler);
            MessageBus.UnregisterEventHandler<MaterialsDeletedInMatFile>(OnMaterialsDeletedFromMatFileDomainEventHandler);

            // Also clears CurrentAsset, so dispatcher work queued by the event handlers before
            // this point finds null and skips.
            CancelCurrentOperation();
        }

        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);

            // Multiple selections or non-mat files load nothing. The list stays empty after the
            // clear done when the previous session ended.
            if (!IsAvailableFor(selectionSnapshot)) return;

            // Load materials for first selected item

            IBaseItem firstSelectedItem = selectionSnapshot.FirstSelectedItem;

            if (CanShowAsset(firstSelectedItem))
            {
                LoadMaterialsFromAsset(firstSelectedItem, false);
            }
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            CancelCurrentOperation();
        }

        #endregion // Overrides

        #region AsyncProcesses

        private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
        {
            // The && runs CanShowAsset only when exactly one item is selected.
            return selectionSnapshot.HasSignleSelectedItemOnly && CanShowAsset(selectionSnapshot.FirstSelectedItem);
        }

        private bool CanShowAsset(IBaseItem asset)
        {
            return asset.IsMatFile();
        }

        private void CancelCurrentOperation()
        {
            // Cleared first, so handlers queued on the dispatcher see null and do not reload.
            CurrentAsset = null;

            // Cancel any background operations
            if (mTokenSource != null)
            {
                // The indicator is reset explicitly because the cancelled load's finally block
                // skips Stop once its token is cancelled.
                IsLoading = false;
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }

            mLoadingHelper.Stop();

            FriendlyStateViewModel.Hide();

            // Disposes each item view model before removing it.
            ClearMaterials();
        }

        /// <summary>
        /// Cancels the previous load's source and creates a new one, so only the latest load keeps
        /// adding materials.
        /// </summary>
        private CancellationToken GetOrCreateCancellation()
        {
            // Unlike CancelCurrentOperation, this keeps CurrentAsset and the current items,
            // because the caller's callback replaces them.
            if (mTokenSource != null)
            {
                IsLoading = false;
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mLoadingHelper.Stop();
            }

            mTokenSource = new CancellationTokenSource();

            return mTokenSource.Token;
        }

        private void RefreshMaterialsForCurrentAsset(bool showLoading)
        {
            if (CurrentAsset == null) return;
            // Refreshes always bypass the cache. The callback takes its snapshot of the selection
            // only once the new data has arrived.
            LoadMaterials(CurrentAsset, showLoading, true, async (matMaterialInfoList, cancellation) =>
            {
                // This is needed when a material list changes and we want to retain the selected materials.

                MaxMaterialDetails[] selectedMaterialDetails = SelectedMaterials.Select(m => m.GetDetails()).ToArray();

                // Clear current materials and reload them

                ClearMaterials();

                // Items are added directly rather than through the dispatcher. An item is
                // reselected when both index and name match; for example, a selected {Index 2,
                // Name "Brick"} is kept only if Brick is still at index 2 in the reloaded list.
                foreach (MaxMaterialInfo materialInfo in matMaterialInfoList.OrderBy(d => d.Index))
                {
                    MaterialViewModel vm = MaterialViewModel.FromMaterialInfo(this, CurrentAsset, materialInfo);
                    mMaterials.Add(vm);

                    // Check if material was previously selected
                    vm.IsSelected = selectedMaterialDetails.Any(d => d.Index == vm.Index && d.Name == vm.Name);
                }
            });
        }

        private void LoadMaterialsFromAsset(IBaseItem asset, bool ignoreCache)
        {
            // Store current asset            
            CurrentAsset = asset;
                        
            // Loading is always shown here. The cache is skipped only when ignoreCache is true, as
            // in ForceRefreshView.
            LoadMaterials(asset, true, ignoreCache, async (matMaterialInfoList, cancellation) =>
            {
                foreach (MaxMaterialInfo materialInfo in matMaterialInfoList.OrderBy(d => d.Index))
                {
                    // Each item is added by a separate dispatcher call at SystemIdle priority, so
                    // the list fills gradually without blocking input. The token is passed with
                    // every call so a newer load can stop the remaining additions.
                    await mDispatcherService.SendWorkAsync(() => mMaterials.Add(MaterialViewModel.FromMaterialInfo(this, asset, materialInfo)), cancellation, DispatcherPriority.SystemIdle);
                }
            });
        }

        /// <summary>
        /// Shared by first load, forced reload and refresh; async void, so every failure must be
        /// caught here. Each new load cancels the previous load's token source, as does ending the
        /// session or disabling the tab.
        /// </summary>
        private async void LoadMaterials(IBaseItem asset, bool showLoading, bool ignoreCache,
            Func<IEnumerable<MaxMaterialInfo>, CancellationToken, Task> OnMaterialsLoadedAsync)
        {
            // Must come before the await, so a load started later always cancels this one and not
            // the reverse.
            CancellationToken cancellation = GetOrCreateCancellation();

            if (showLoading) mLoadingHelper.Start();

            try
            {
                var cachingOption = ignoreCache ? ServiceCachingOptions.IgnoreCache : ServiceCachingOptions.None;

                GetMaterialsResult getMatMaterialsResult = await MatFilesManager.GetMaterialsAsync(asset.FilePath, cachingOption, cancellation);

                // A newer load, the end of the session or disabling the tab may have cancelled the
                // token during the await. Returning here leaves the list to whoever cancelled it.
                if (cancellation.IsCancellationRequested) return;
                
                if (getMatMaterialsResult.IsSuccessful)
                {                    
                    await OnMaterialsLoadedAsync(getMatMaterialsResult.Materials, cancellation);
                }
                else
                {
                    // When the service is unavailable, the tab's own icon is shown; any other
                    // failure shows the error icon. Both cases show the result's error message.
                    if(getMatMaterialsResult.ActionStatus == MatFileActionStatus.ServiceNotAvailable)
                        FriendlyStateViewModel.Show(IconID, getMatMaterialsResult.Error.Message);
                    else
                        FriendlyStateViewModel.Show("MessageDialogErrorIconGeometry", getMatMaterialsResult.Error.Message);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Logged on the thread pool without awaiting, so logging never delays or fails the
                // UI path.
                Task.Run(() => { Log.Error(ex, "Error while loading previews"); });

                // A cancelled load shows nothing, so it cannot overwrite the state of the load
                // that replaced it.
                if (!cancellation.IsCancellationRequested)
                {
                    FriendlyStateViewModel.Show("MessageDialogErrorIconGeometry", "Sorry... something went wrong");
                }
            }
            finally
            {
                // The helper is shared between loads. Whoever cancels a load has already stopped
                // the helper, and calling Stop here after a cancel would hide the newer load's
                // indicator.
                if (showLoading && !cancellation.IsCancellationRequested)
                {
                    mLoadingHelper.Stop();
                }
            }
        }

        private void ClearMaterials()
        {
            foreach (MaterialViewModel vm in mMaterials)
            {
                // Each item view model is disposed before the collection drops it.
                vm.Dispose();
            }

            mMaterials.Clear();
        }

        private void AdjustIndices()
        {
            // Renumbers the items to 0..n-1. For example, removing Index 1 from [0,1,2] leaves
            // [0,2], which becomes [0,1].
            for (int i = 0; i < mMaterials.Count; i++)
            {
                mMaterials[i].Index = i;
            }
        }

        private void RemoveMaterials(IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            // GetMaterialVMs returns an array, so removing from mMaterials inside the loop does
            // not disturb the enumeration.
            IEnumerable<MaterialViewModel> removeVMs = GetMaterialVMs(materialDetailsList);

            foreach (MaterialViewModel vm in removeVMs)
            {
                vm.Dispose();
                mMaterials.Remove(vm);
            }

            AdjustIndices();
        }

        private IEnumerable<MaterialViewModel> GetMaterialVMs(IEnumerable<MaxMaterialDetails> materialDetailsList)
        {
            // An item matches only when both name and index agree. If two items share a name and
            // index, both are removed.
            return mMaterials.Where(vm => materialDetailsList.Any(d => d.Name == vm.Name && d.Index == vm.Index)).ToArray();
        }

        #endregion // AsyncProcesses

        #region Event handlers

        // SYNC version on UI thread
        private void OnMatFilesManagerAvailabilityChangedEEventHandler(object sender, EventArgs e)
        {
            // Checked here and again inside the queued work, because the session may end before
            // that work runs.
            if (CurrentAsset != null)
            {
                // Defer such that other dependent event handlers will do their job before this one
                mDispatcherService.SendWorkAsync(() =>
                {
                    if (CurrentAsset != null)
                    {
                        // Remove "Could not connect to Max" info
                        FriendlyStateViewModel.Hide();

                        // Try to load materials immediately - availablility can *temporarily* become true and then turn false again
                        if (MatFilesManager.IsAvailable)
                        {
                            // Reloads only if the manager reports itself available when the work
                            // actually runs, since availability can flip back quickly.
                            RefreshMaterialsForCurrentAsset(true);
                        }
                    }
                }, DispatcherPriority.Normal);
            }
        }
        
        // SYNC version, triggered by domain event
        private void OnMaterialsAddedToMatFileDomainEventHandler(MaterialsAddedToMatFile evnt)
        {
            if (CurrentAsset != null && evnt.FilePath == CurrentAsset.FilePath)
            {
                // Queued at ApplicationIdle priority; the file path is compared again when the
                // work runs, because the shown asset may have changed by then.
                mDispatcherService.BeginInvoke(() =>
                {
                    if (CurrentAsset != null && evnt.FilePath == CurrentAsset.FilePath)
                    {
                        // Without a loading indicator, so the list updates quietly and the
                        // selection is restored by index and name.
                        RefreshMaterialsForCurrentAsset(false);
                    }
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        // SYNC version, triggered by domain event
        private void OnMaterialsDeletedFromMatFileDomainEventHandler(MaterialsDeletedInMatFile evnt)
        {
            if (CurrentAsset != null && evnt.FilePath == CurrentAsset.FilePath)
            {
                mDispatcherService.BeginInvoke(() =>
                {
                    // In the meantime, this might have changed to null again!
                    if (CurrentAsset != null && evnt.FilePath == CurrentAsset.FilePath)
                    {
                        // The deleted items are removed and renumbered at once, so they disappear
                        // before the full reload finishes.
                        RemoveMaterials(evnt.MaterialDetailsList);

                        // Refresh will reload latest materials incl. textures etc.
                        RefreshMaterialsForCurrentAsset(false);
                    }
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        #endregion // Event handlers
    }
}
