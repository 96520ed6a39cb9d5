/*
 * Drives a window that renames a batch of assets: each asset gets an item view model, and the list
 * is filtered by a search string through a collection view. Selecting an item computes its new
 * name from the transformation settings. Changing those settings recomputes the names of every
 * selected item. Rename, undo, transformation and path-change handling all wait on one async lock,
 * so they never interleave across awaits. Selection is mirrored in SelectedAssets, and that
 * collection drives the counts and the enabled state of each button. Disposal unregisters the
 * message bus handlers and the item handlers, then saves the settings and window size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components.BatchRenameAssets;
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.ViewModels;
using System.Runtime.CompilerServices;

namespace Connecter.ViewModels.BatchRenameAssets
{
    /// <summary>
    /// NonShared creation policy makes the container build a new instance for each import, so every
    /// window gets its own selection, lock and message bus registrations.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), ExportViewModel("BatchRenameAssetsViewModel")]
    internal class BatchRenameAssetsViewModel : BaseViewModel, IBatchRenameAssetsViewModel
    {
        #region Constructors

        /// <summary>
        /// Order matters: the settings view models, collections, collection view and guards must
        /// exist before the PropertyChanged handlers and commands that use them are wired. The
        /// message bus registrations at the end are undone in OnDispose.
        /// </summary>
        [ImportingConstructor]
        public BatchRenameAssetsViewModel(IDispatcherService dispatcherService, IComponentSettingsProvider settingsProvider,
            IItemPreviewsManager itemPreviewsManager,
            ILightboxPresenterService lightboxPresenterService,
            IAssetsNameTransformer assetsNameTransformer,
            IItemsManager itemsManager,
            IFileSystem fileSystem)
        {
            // The settings provider wraps the injected one. The two settings view models receive
            // this view model as their owner.
            SettingsProvider = new BatchRenameAssetsSettingsProvider(settingsProvider);
            SettingsViewModel = new BatchRenameAssetsSettingsViewModel(this);
            TransformationSettingsViewModel = new BatchRenameAssetsTransformationSettingsViewModel(this);
            // Any property change on the transformation settings recomputes the new names of every
            // selected asset, through HandleTransformationSettingsChanged.
            TransformationSettingsViewModel.PropertyChanged += OnTransformationSettingsViewModelPropertyChangedEventHandler;

            mAssetsNameTransformer = assetsNameTransformer;

            DispatcherService = dispatcherService;
            ItemPreviewsManager = itemPreviewsManager;
            LightBoxPresenterService = lightboxPresenterService;
            ItemsManager = itemsManager;
            FileSystem = fileSystem;
            AssetsToDisplay = new ObservableCollectionEx<IBatchRenameAssetsAssetToDisplayViewModel>();
            // Removals from this collection unhook the removed items' PropertyChanged handlers,
            // and every change refreshes the total count text.
            AssetsToDisplay.CollectionChanged += OnAssetsToDisplayCollectionChangedEventHandler;

            // The view wraps AssetsToDisplay, and the filter is re-evaluated only when Refresh is
            // called, in RefreshResultsToDisplayCollectionView.
            mAssetsToDisplayCollectionView = new ListCollectionView(AssetsToDisplay);
            mAssetsToDisplayCollectionView.Filter = obj =>
                ShouldShowViewModelToDisplay((IBatchRenameAssetsAssetToDisplayViewModel)obj);

            // mSelectAllGuard wraps the SelectAll handling, and mItemIsSelectedChangedGuard wraps
            // the per-item IsSelected handling. The bulk selection changes below run through the
            // same guards with ActivateFor.
            mSelectAllGuard = new EventCascadeGuard();
            mItemIsSelectedChangedGuard = new EventCascadeGuard();

            mSelectedAssets = new ObservableCollectionEx<IBatchRenameAssetsAssetToDisplayViewModel>();
            mSelectedAssets.CollectionChanged += OnSelectedAssetsCollectionChangedEventHandler;

            // The view model listens to its own notifications, so setting SearchString or
            // SelectAll from anywhere triggers the filter or select-all handling.
            PropertyChanged += OnPropertyChangedEventhandler;

            SelectAllCommand = new DelegateCommand(SelectAllCommandAction);
            ClearSearchStringCommand = new DelegateCommand(ClearSearchStringCommandAction);
            RenameAssetsCommand = new DelegateCommand(RenameAssetsCommandAction);
            UndoCommand = new DelegateCommand(UndoCommandAction);
            EnterRenameModeCommand = new DelegateCommand(EnterRenameModeCommandAction);
            RemoveSelectedAssetsCommand = new DelegateCommand(RemoveSelectedAssetsCommandAction);
            RefreshAssetsCommand = new DelegateCommand(RefreshAssetsCommandAction);

            // GetWindowSettings never returns null, so Initialize always receives usable sizes.
            var windowSettings = GetWindowSettings();
            SizeViewModel = new BatchRenameAssetsSizeViewModel();
            SizeViewModel.Initialize(windowSettings);
            HookToItemFullPathChangedEvent();
            MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSEventHandler);
        }
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// mSelectAll starts false, so setting it to true raises a change and runs
        /// HandleSelectAllSettingChanged. That selects every item the filter shows, and each
        /// selection computes that item's new name.
        /// </summary>
        public void Initialize(IEnumerable<IBaseItem> assets)
        {
            LoadAssetsToDisplay(assets);
            SelectAll = true;
        }
        #endregion Public methods

        #region Properites
        internal IFileSystem FileSystem { get; private set; }

        internal IItemsManager ItemsManager { get; private set; }

        internal IDispatcherService DispatcherService { get; private set; }

        internal IItemPreviewsManager ItemPreviewsManager { get; private set; }

        internal ILightboxPresenterService LightBoxPresenterService { get; private set; }

        internal BatchRenameAssetsSettingsProvider SettingsProvider { get; private set; }

        public BatchRenameAssetsSettingsViewModel SettingsViewModel { get; set; }

        public BatchRenameAssetsTransformationSettingsViewModel TransformationSettingsViewModel { get; set; }

        /// <summary>
        /// Window size values are stored in SizeViewModel, which OnDispose turns into persisted
        /// window settings.
        /// </summary>
        public int WindowWidth
        {
            get { return SizeViewModel.WindowWidth; }
            set { SizeViewModel.WindowWidth = value; }
        }

        public int WindowHeight
        {
            get { return SizeViewModel.WindowHeight; }
            set { SizeViewModel.WindowHeight = value; }
        }

        public int WindowMinWidth 
        {
            get { return SizeViewModel.WindowMinWidth; }
            set { SizeViewModel.WindowWidth = value; }
        }

        public int WindowMinHeight 
        {
            get { return SizeViewModel.WindowMinHeight; }
            set { SizeViewModel.WindowHeight = value; }
        }

        public BatchRenameAssetsSizeViewModel SizeViewModel { get; private set; }

        public ObservableCollectionEx<IBatchRenameAssetsAssetToDisplayViewModel> AssetsToDisplay { get; private set; }

        public ICollectionView AssetsToDisplayCollectionView
        {
            get { return mAssetsToDisplayCollectionView; }
        }

        public ObservableCollectionEx<IBatchRenameAssetsAssetToDisplayViewModel> SelectedAssets
        {
            get { return mSelectedAssets; }
        }

        /// <summary>
        /// Display text such as "3 assets", rebuilt by RefreshAssetsInTotalCount whenever
        /// AssetsToDisplay changes.
        /// </summary>
        public string AssetsInTotalCount
        {
            get { return mAssetsInTotalCount; }
            set
            {
                if (mAssetsInTotalCount == value) return;
                mAssetsInTotalCount = value;
                OnPropertyChanged("AssetsInTotalCount");
            }
        }

        /// <summary>
        /// Display text such as "2 selected", rebuilt from the SelectedAssets count.
        /// </summary>
        public string SelectedCount
        {
            get { return mSelectedCount; }
            set
            {
                if (mSelectedCount == value) return;
                mSelectedCount = value;
                OnPropertyChanged("SelectedCount");
            }
        }

        /// <summary>
        /// A change here is handled in OnPropertyChangedEventhandler. Setting true selects all
        /// visible items, and setting false clears the selection.
        /// </summary>
        public bool SelectAll
        {
            get { return mSelectAll; }
            set
            {
                if (mSelectAll == value) return;
                mSelectAll = value;
                OnPropertyChanged("SelectAll");
            }
        }

        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                // The comparison ignores case, so changing "Photo" to "photo" raises no
                // notification and does not re-run the filter.
                if (string.Equals(mSearchString, value, StringComparison.OrdinalIgnoreCase)) return;
                mSearchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        /// <summary>
        /// Each button's enabled state includes !IsProcessing, so every change re-evaluates all
        /// buttons.
        /// </summary>
        public bool IsProcessing
        {
            get { return mIsProcessing; }
            set
            {
                if (mIsProcessing == value) return;
                mIsProcessing = value;
                OnPropertyChanged("IsProcessing");
                RefreshAllButtons();
            }
        }

        public string ProcessingMessage
        {
            get { return mProcessingMessage; }
            set
            {
                if (mProcessingMessage == value) return;
                mProcessingMessage = value;
                OnPropertyChanged("ProcessingMessage");
            }
        }

        public bool IsRenameButtonEnabled
        {
            get { return mIsRenameButtonEnabled; }
            set
            {
                if (mIsRenameButtonEnabled == value) return;
                mIsRenameButtonEnabled = value;
                OnPropertyChanged("IsRenameButtonEnabled");
            }
        }

        public bool IsUndoButtonEnabled
        {
            get { return mIsUndoButtonEnabled; }
            set
            {
                if (mIsUndoButtonEnabled == value) return;
                mIsUndoButtonEnabled = value;
                OnPropertyChanged("IsUndoButtonEnabled");
            }
        }

        public bool IsEditButtonEnabled
        {
            get { return mIsEditButtonEnabled; }
            set
            {
                if (mIsEditButtonEnabled == value) return;
                mIsEditButtonEnabled = value;
                OnPropertyChanged("IsEditButtonEnabled");
            }
        }

        public bool IsRemoveButtonEnabled
        {
            get { return mIsRemoveButtonEnabled; }
            set
            {
                if (mIsRemoveButtonEnabled == value) return;
                mIsRemoveButtonEnabled = value;
                OnPropertyChanged("IsRemoveButtonEnabled");
            }
        }

        public bool IsRefreshButtonEnabled
        {
            get { return mIsRefreshButtonEnabled; }
            set
            {
                if (mIsRefreshButtonEnabled == value) return;
                mIsRefreshButtonEnabled = value;
                OnPropertyChanged("IsRefreshButtonEnabled");
            }
        }
        #endregion

        #region Commands
        public DelegateCommand SelectAllCommand { get; private set; }
        public DelegateCommand ClearSearchStringCommand { get; private set; }
        public DelegateCommand RenameAssetsCommand { get; private set; }
        public DelegateCommand UndoCommand { get; private set; }
        public DelegateCommand EnterRenameModeCommand { get; private set; }
        public DelegateCommand RemoveSelectedAssetsCommand { get; private set; }
        public DelegateCommand RefreshAssetsCommand { get; private set; }

        #region Command actions
        private void SelectAllCommandAction()
        { 
            SelectAll = true;
        }

        private void ClearSearchStringCommandAction()
        {
            SearchString = string.Empty;
        }

        private async void RenameAssetsCommandAction()
        {
            ProcessingMessage = "Renaming assets";
            IsProcessing = true;
            RefreshAllButtons();
            // Renames run one at a time under the operations lock, so transformations or
            // path-change handling cannot run between the awaits.
            using (await mOperationsLock.AcquireLockAsync())
            {
                try
                {
                    // While unhooked, ItemFullPathChanged messages published during these renames
                    // are not handled by this view model. The finally block re-registers the
                    // handler even if a rename throws.
                    UnhookToItemFullPathChangedEvent();
                    // The snapshot keeps the loop stable if SelectedAssets changes across the
                    // awaits. Items whose transformation left the name unchanged are skipped.
                    foreach (var vm in SelectedAssets.ToArray())
                    {
                        if (vm.Status == BatchRenameAssetsResultType.TransformationNotApplied) continue;
                        await vm.RenameAssetAsync();
                    }
                }
                finally
                {
                    HookToItemFullPathChangedEvent();
                }
            }

            // Names have changed, so the filter is re-run while the selection is preserved. The
            // refresh happens after the lock is released.
            RefreshResultsToDisplayCollectionView();
            IsProcessing = false;
            RefreshAllButtons();
        }

        /// <summary>
        /// Undo covers every item the filter currently shows, selected or not, one item at a time
        /// under the lock. Hidden items are not undone.
        /// </summary>
        private async void UndoCommandAction()
        {
            ProcessingMessage = "Undoing assets";
            IsProcessing = true;
            RefreshAllButtons();
            using (await mOperationsLock.AcquireLockAsync())
            {
                foreach (BatchRenameAssetsAssetToDisplayViewModel vm in AssetsToDisplayCollectionView.ToList<IBatchRenameAssetsAssetToDisplayViewModel>())
                {
                    await vm.UndoAsync();
                }
            }

            RefreshResultsToDisplayCollectionView();
            IsProcessing = false;
            RefreshAllButtons();
        }

        /// <summary>
        /// Edit mode opens only when exactly one asset is selected. With zero or several selected,
        /// nothing happens.
        /// </summary>
        private void EnterRenameModeCommandAction()
        {
            if (mSelectedAssets.Count() == 1)
            {
                var vm = mSelectedAssets.First();
                vm.GoToEditMode();
            }
        }

        private void RemoveSelectedAssetsCommandAction()
        {
            var assetsToRemove = SelectedAssets.ToArray();
            RemoveAssets(assetsToRemove);
        }

        /// <summary>
        /// Each file is checked in turn, and the missing ones are collected and then removed in one
        /// batch. This command does not set IsProcessing or take the operations lock.
        /// </summary>
        public async void RefreshAssetsCommandAction()
        {
            var assetsToRemove = new List<IBatchRenameAssetsAssetToDisplayViewModel>();
            foreach (var vm in AssetsToDisplay.ToArray())
            {
                var assetFileExists = await FileSystem.FileExistsAsync(vm.FilePath);
                if (!assetFileExists) assetsToRemove.Add(vm);
            }

            if (assetsToRemove.Any())
            {
                RemoveAssets(assetsToRemove);
            }
        }
        #endregion
        #endregion Commands

        #region Private methods
        /// <summary>
        /// A read failure is logged, and both a failure and a null result fall back to the default
        /// settings, so the caller always gets a value.
        /// </summary>
        private BatchRenameAssetsWindowSettings GetWindowSettings()
        {
            BatchRenameAssetsWindowSettings result = null;
            try
            {
                result = SettingsProvider.BatchRenameAssetsWindowSettings;
            }
            catch (Exception x)
            {
                Log.Error(x, "Error while reading batch rename assets window settings");
            }

            if (result == null)
            {
                result = BatchRenameAssetsWindowSettings.Default();
            }
            return result;
        }

        /// <summary>
        /// If creating a view model throws, loading stops at that asset, but the assets already
        /// added stay. The finally block always clears IsProcessing and refreshes the buttons.
        /// </summary>
        private void LoadAssetsToDisplay(IEnumerable<IBaseItem> assets)
        {
            try
            {
                ProcessingMessage = "Loading assets";
                IsProcessing = true;
                RefreshAllButtons();
                foreach (IBaseItem asset in assets)
                {
                    AssetsToDisplay.Add(CreateViewModel(asset));
                }
            }
            catch (Exception x)
            {
                Log.Error(x, "Error while loading assets");
            }
            finally
            {
                IsProcessing = false;
                RefreshAllButtons();
            }
        }

        /// <summary>
        /// Every item view model created here is subscribed. The subscription is removed when the
        /// item leaves AssetsToDisplay, or on dispose.
        /// </summary>
        private BatchRenameAssetsAssetToDisplayViewModel CreateViewModel(IBaseItem asset)
        {
            var result = new BatchRenameAssetsAssetToDisplayViewModel(this, asset, ItemPreviewsManager, ItemsManager, FileSystem);
            result.PropertyChanged += OnAssetToDisplayViewModelPropertyChangedEventHandler;
            return result;
        }

        /// <summary>
        /// An item shows when there is no search text or it has no display name. Otherwise the
        /// item's own ShouldShowViewModel decides.
        /// </summary>
        private bool ShouldShowViewModelToDisplay(IBatchRenameAssetsAssetToDisplayViewModel vm)
        {
            return SearchString.IsNullOrEmpty() ||
                vm.FileNameToDisplay.IsNullOrEmpty() ||
                vm.ShouldShowViewModel();
        }

        /// <summary>
        /// Recomputes the names of selected assets in the order the filtered view lists them.
        /// Numbering counts only selected, visible items, so selected items hidden by the filter
        /// get no new number here.
        /// </summary>
        private async void ApplyTransformationToSelectedAssets()
        {
            // The check runs before the lock is taken, so with nothing selected the call returns
            // without waiting on other operations.
            if (SelectedAssets.Count() == 0) return;
            using (await mOperationsLock.AcquireLockAsync())
            {
                // The index starts one below the configured start and is incremented before each
                // use. A start of 5 with three selected visible items numbers them 5, 6 and 7.
                var index = TransformationSettingsViewModel.Settings.NumberingTransformationStartFrom - 1;
                foreach (var vm in AssetsToDisplayCollectionView.ToList<IBatchRenameAssetsAssetToDisplayViewModel>())
                {
                    if (!vm.IsSelected) continue;
                    index++;
                    var context = new AssetsNameTransformContext(vm.FileName, index, TransformationSettingsViewModel.Settings);
                    try
                    {
                        await mAssetsNameTransformer.TransformAsync(context);
                        ApplyTransformedName(vm, context);
                        UpdateStatus(vm, context);
                        // Yields briefly between items. A failure on one item is logged and the
                        // loop continues with the next.
                        await Task.Delay(1);
                    }
                    catch (Exception x)
                    {
                        Log.Error(x, string.Format("Error while transforming name of an asset {0}", vm.FilePath));
                    }
                    finally
                    {
                        // The rename and edit buttons depend on the statuses just written, so they
                        // are refreshed after every item, even one that failed.
                        RefreshIsRenameButtonEnabled();
                        RefreshIsEditButtonEnabled();
                    }
                }
            }
        }

        /// <summary>
        /// Used when numbering is off or a single asset changed, so the index passed is always 0.
        /// The lock orders this call after any transformation already running.
        /// </summary>
        private async void ApplyTransformationToAsset(IBatchRenameAssetsAssetToDisplayViewModel vm)
        {
            using (await mOperationsLock.AcquireLockAsync())
            {
                var index = 0;
                var context = new AssetsNameTransformContext(vm.FileName, index, TransformationSettingsViewModel.Settings);
                try
                {
                    await mAssetsNameTransformer.TransformAsync(context);
                    ApplyTransformedName(vm, context);
                    UpdateStatus(vm, context);
                }
                catch (Exception x)
                {
                    Log.Error(x, string.Format("Error while transforming name of an asset {0}", vm.FilePath.FullPath));
                }
                finally
                {
                    RefreshIsRenameButtonEnabled();
                    RefreshIsEditButtonEnabled();
                }
            }
        }

        /// <summary>
        /// The context's result type is downgraded to TransformationNotApplied when the new name
        /// equals the current name without its extension (an exact, case-sensitive match). For
        /// example, "photo" renamed to "photo" gets that status, and RenameAssetsCommandAction
        /// later skips the item.
        /// </summary>
        private void ApplyTransformedName(IBatchRenameAssetsAssetToDisplayViewModel vm, AssetsNameTransformContext context)
        {
            ApplyNewName(vm, context);
            var currentName = vm.FileName.NameWithoutExtension;
            var newName = vm.NewFileName;
            if (currentName.Equals(newName))
            {
                context.ResultType = BatchRenameAssetsResultType.TransformationNotApplied;
            }
        }

        /// <summary>
        /// Resets a deselected item so it neither shows a new name nor counts toward the rename and
        /// edit buttons.
        /// </summary>
        private void ClearAppliedNewName(IBatchRenameAssetsAssetToDisplayViewModel vm)
        {
            vm.Status = BatchRenameAssetsResultType.TransformationNotApplied;
            vm.NewFileName = string.Empty;
        }

        private void ApplyNewName(IBatchRenameAssetsAssetToDisplayViewModel vm, AssetsNameTransformContext context)
        {
            vm.NewFileName = context.TransformedFileName;
        }

        /// <summary>
        /// The match set includes the asset itself, so more than one match means a real collision.
        /// Every asset in the set then gets the same-names warning instead of the transformer's
        /// result.
        /// </summary>
        private void UpdateStatus(IBatchRenameAssetsAssetToDisplayViewModel vm, AssetsNameTransformContext context)
        {
            var vmsWithDuplicatedFileNames = GetDuplicatedFileNames(vm);

            if (vmsWithDuplicatedFileNames.Count() > 1)
            {
                foreach (var s in vmsWithDuplicatedFileNames)
                {
                    s.Status = BatchRenameAssetsResultType.TransformationWarningSameNames;
                }
            }
            else
            {
                vm.Status = context.ResultType;
            }
        }

        /// <summary>
        /// Compares full target paths, built from each selected asset's directory and its displayed
        /// new name. Two selected files in one folder that both become "a.jpg" match, while the
        /// same name in different folders does not. An asset with no new name matches nothing.
        /// </summary>
        private IBatchRenameAssetsAssetToDisplayViewModel[] GetDuplicatedFileNames(IBatchRenameAssetsAssetToDisplayViewModel vm)
        {
            if (vm.NewFileName.IsNullOrEmpty()) return new IBatchRenameAssetsAssetToDisplayViewModel[]{};
            return SelectedAssets
                .Where(a => a.FilePath.DirectoryPath.GetFilePath(a.NewFileNameToDisplay) == vm.FilePath.DirectoryPath.GetFilePath(vm.NewFileNameToDisplay))
                .ToArray();
        }

        /// <summary>
        /// Removing an asset takes it out of AssetsToDisplay and SelectedAssets. Its handlers are unhooked by the
        /// collection-changed handler.
        /// </summary>
        private void RemoveAssets(IEnumerable<IBatchRenameAssetsAssetToDisplayViewModel> assets)
        {
            foreach (BatchRenameAssetsAssetToDisplayViewModel a in assets)
            {
                AssetsToDisplay.Remove(a);
                mSelectedAssets.Remove(a);
            }
            RefreshSelectedCount();
        }

        private void HandleFilterChanged()
        {
            // The selection is fixed before the view is refreshed, so the refresh saves and
            // restores the corrected selection.
            FixupSelectionOnFilterChanged();
            RefreshResultsToDisplayCollectionView();
        }

        private void HandleSelectAllSettingChanged()
        {
            // Clears the whole selection, then sets every visible item to the SelectAll value.
            // Unchecking leaves nothing selected, and checking selects only the items the filter
            // shows.
            mSelectAllGuard.Guard(delegate
            {
                ClearSelection();
                foreach (BatchRenameAssetsAssetToDisplayViewModel a in AssetsToDisplayCollectionView)
                {
                    a.IsSelected = SelectAll;
                }
            });
            RefreshSelectedCount();
            RefreshIsRenameButtonEnabled();
        }

        private void HandleTransformationSettingsChanged()
        {
            ApplyTransformationToSelectedAssets();
        }

        /// <summary>
        /// Reacts to one item's IsSelected change. With numbering enabled, any selection change
        /// renumbers all selected items, because each item's number depends on its position among
        /// them. Without numbering, only the selected item itself is transformed.
        /// </summary>
        private void HandleIsSelectedChanged(BatchRenameAssetsAssetToDisplayViewModel vm)
        {
            mItemIsSelectedChangedGuard.Guard(delegate
            {
                if (vm.IsSelected)
                {
                    SelectedAssets.Add(vm);
                    if (TransformationSettingsViewModel.Settings.NumberingTransformationIsEnabled)
                    {
                        ApplyTransformationToSelectedAssets();
                    } 
                    else
                    {
                        ApplyTransformationToAsset(vm);
                    }
                }
                else
                {
                    SelectedAssets.Remove(vm);
                    // The cleared item's new name no longer counts for duplicate checks or
                    // buttons, and the remaining items are renumbered only when numbering is on.
                    ClearAppliedNewName(vm);

                    if (TransformationSettingsViewModel.Settings.NumberingTransformationIsEnabled)
                    {
                        ApplyTransformationToSelectedAssets();
                    }

                    // Deselecting any item unchecks SelectAll. The change runs through
                    // mSelectAllGuard.ActivateFor, the guard HandleSelectAllSettingChanged runs
                    // its body through.
                    if (SelectAll)
                    {
                        mSelectAllGuard.ActivateFor(delegate
                        {
                            SelectAll = false;
                        });
                    }
                }
            });
        }

        /// <summary>
        /// With SelectAll on, the selection follows the filter exactly, so newly visible items are
        /// selected as well. With SelectAll off, hidden items are deselected and visible items keep
        /// their state.
        /// </summary>
        private void FixupSelectionOnFilterChanged()
        {
            if (SelectAll)
            {
                foreach (var vm in AssetsToDisplay)
                {
                    vm.IsSelected = vm.ShouldShowViewModel();
                }
            }
            else
            {
                foreach (var vm in AssetsToDisplay)
                {
                    if (!vm.ShouldShowViewModel())
                    {
                        vm.IsSelected = false;
                    }
                }
            }
            RefreshSelectedCount();
            RefreshIsRenameButtonEnabled();
        }

        private void ClearSelection()
        {
            // Items are deselected and their new names cleared inside the item guard, then
            // SelectedAssets is emptied in one call.
            mItemIsSelectedChangedGuard.ActivateFor(delegate
            {
                foreach (var vm in mSelectedAssets)
                {
                    vm.IsSelected = false;
                    ClearAppliedNewName(vm);
                }
                mSelectedAssets.Clear();
            });
        }

        /// <summary>
        /// Refreshing the view can disturb the selection, so the selected set is saved first, every
        /// item is deselected, the view is refreshed, and then each item in AssetsToDisplay is
        /// restored from the set. This includes items the filter now hides.
        /// </summary>
        private void RefreshResultsToDisplayCollectionView()
        {
            if (mSelectedAssets.Any())
            {
                var selectedResults = new HashSet<IBatchRenameAssetsAssetToDisplayViewModel>(mSelectedAssets);
                mItemIsSelectedChangedGuard.ActivateFor(delegate
                {
                    foreach (var vm in selectedResults)
                    {
                        vm.IsSelected = false;
                    }
                    mAssetsToDisplayCollectionView.Refresh();
                    foreach (var vm in AssetsToDisplay)
                    {
                        vm.IsSelected = selectedResults.Contains(vm);
                    }
                });
            }
            else
            {
                mAssetsToDisplayCollectionView.Refresh();
            }
        }

        private void RefreshAssetsInTotalCount()
        {
            AssetsInTotalCount = string.Format("{0} assets", AssetsToDisplay.Count().ToString());
        }

        private void RefreshSelectedCount()
        {
            SelectedCount = string.Format("{0} selected", mSelectedAssets.Count());
        }

        /// <summary>
        /// Enabled when at least one selected asset has a successfully applied transformation and
        /// no operation is running.
        /// </summary>
        private void RefreshIsRenameButtonEnabled()
        {
            IsRenameButtonEnabled = SelectedAssets
                .Where(a => a.Status == BatchRenameAssetsResultType.TransformationAppliedSuccessfully).Count() > 0 && !IsProcessing;
        }

        /// <summary>
        /// Looks at every loaded asset, not only the selected ones.
        /// </summary>
        private void RefreshIsUndoButtonEnabled()
        { 
            IsUndoButtonEnabled = !IsProcessing && AssetsToDisplay.Any(a => a.CanUndo);
        }

        /// <summary>
        /// Enabled only when exactly one selected asset has an applied transformation or edit,
        /// nothing is processing, and no item is in edit mode. Two such assets disable it.
        /// </summary>
        private void RefreshIsEditButtonEnabled()
        {
            IsEditButtonEnabled = SelectedAssets
                .Where(a => a.Status == BatchRenameAssetsResultType.TransformationAppliedSuccessfully || 
                    a.Status == BatchRenameAssetsResultType.EditApplied)
                .Count() == 1 && !IsProcessing && !mIsInEditMode;
        }

        private void RefreshIsRemoveButtonEnabled()
        {
            IsRemoveButtonEnabled = SelectedAssets.Count() > 0 && !IsProcessing;
        }

        private void RefreshIsRefreshButtonEnabled()
        {
            IsRefreshButtonEnabled = !IsProcessing;
        }

        private void RefreshAllButtons()
        { 
            RefreshIsRenameButtonEnabled();
            RefreshIsUndoButtonEnabled();
            RefreshIsEditButtonEnabled();
            RefreshIsRemoveButtonEnabled();
            RefreshIsRefreshButtonEnabled();
        }

        /// <summary>
        /// Paired with UnhookToItemFullPathChangedEvent. The rename command unhooks while it runs,
        /// and OnDispose unhooks at the end.
        /// </summary>
        private void HookToItemFullPathChangedEvent()
        {
            MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
        }

        private void UnhookToItemFullPathChangedEvent()
        {
            MessageBus.UnregisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
        }

        /// <summary>
        /// Cast to the concrete type, which is the type CreateViewModel subscribed.
        /// </summary>
        private void UnhookEventHandlers(IEnumerable<IBatchRenameAssetsAssetToDisplayViewModel> assets)
        {
            foreach (BatchRenameAssetsAssetToDisplayViewModel a in assets)
            {
                a.PropertyChanged -= OnAssetToDisplayViewModelPropertyChangedEventHandler;
            }
        }
        #endregion Private methods

        #region Event handlers
        private void OnItemDeletedFromFSEventHandler(ItemDeletedFromFS evnt)
        {
            // Deferred until the application is idle. Only the first asset whose path equals the
            // deleted path is removed.
            DispatcherService.OnApplicationIdle(delegate
            {
                var vm = AssetsToDisplay.FirstOrDefault(i => i.Asset.FilePath == evnt.ItemFilePath);
                if (vm != null)
                {
                    RemoveAssets(new IBatchRenameAssetsAssetToDisplayViewModel[] { vm });
                }
            });
        }

        /// <summary>
        /// The lock is held until the idle-time callback has finished. The matching asset is found
        /// by object reference, its data is re-synced, and its new name is recomputed.
        /// </summary>
        private async void OnItemFullPathChangedEventHandler(ItemFullPathChanged evnt)
        {
            using (await mOperationsLock.AcquireLockAsync())
            {
                Action onAssetTransformed = null;
                onAssetTransformed = delegate
                {
                    var vm = AssetsToDisplay.FirstOrDefault(
                        i => ReferenceEquals(i.Asset, evnt.Item)
                        ) as BatchRenameAssetsAssetToDisplayViewModel;

                    if (vm != null)
                    {
                        vm.SyncWithAsset();
                        ApplyTransformationToAsset(vm);
                    }
                };

                await DispatcherService.OnApplicationIdleAsync(onAssetTransformed);
            }
        }

        private void OnPropertyChangedEventhandler(object sender, PropertyChangedEventArgs e)
        {
            // SearchString re-runs the filter with a selection fix-up, and SelectAll applies the
            // bulk selection. Other properties are ignored here.
            if (e.PropertyName == "SearchString")
            {
                HandleFilterChanged();
            }
            else if (e.PropertyName == "SelectAll")
            {
                HandleSelectAllSettingChanged();
            }
        }

        private void OnAssetToDisplayViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected") 
            { 
                HandleIsSelectedChanged((BatchRenameAssetsAssetToDisplayViewModel)sender);
            }
            else if (e.PropertyName == "IsInEditMode")
            {
                // The flag holds the state of whichever item last reported an edit-mode change.
                mIsInEditMode = ((BatchRenameAssetsAssetToDisplayViewModel)sender).IsInEditMode;
                RefreshIsEditButtonEnabled();
            }
        }

        /// <summary>
        /// Every transformation settings change, whatever property raised it, recomputes the names
        /// of all selected assets.
        /// </summary>
        private void OnTransformationSettingsViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            HandleTransformationSettingsChanged();
        }

        private void OnAssetsToDisplayCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions unhook handlers.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                UnhookEventHandlers(e.OldItems.Cast<IBatchRenameAssetsAssetToDisplayViewModel>());
            }

            RefreshAssetsInTotalCount();
        }

        /// <summary>
        /// Selection changes affect the selected count and the rename, edit and remove buttons, so
        /// all four are refreshed here.
        /// </summary>
        private void OnSelectedAssetsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSelectedCount();
            RefreshIsRenameButtonEnabled();
            RefreshIsEditButtonEnabled();
            RefreshIsRemoveButtonEnabled();
        }
        #endregion Event handlers

        #region Dispose logic
        /// <summary>
        /// Unregisters the message bus handlers and item handlers first. It then saves the
        /// transformation settings and disposes their view model, and last persists the current
        /// window size through the settings provider.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            UnhookToItemFullPathChangedEvent();
            MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSEventHandler);
            UnhookEventHandlers(AssetsToDisplay);
            mSelectedAssets.Clear();
            TransformationSettingsViewModel.PropertyChanged -= OnTransformationSettingsViewModelPropertyChangedEventHandler;
            SettingsViewModel.SaveSettings();
            SettingsViewModel.Dispose();
            SettingsProvider.BatchRenameAssetsWindowSettings = SizeViewModel.GetBatchRenameAssetsWindowSettings();
        }
        #endregion Dispose logic

        /// <summary>
        /// Guards used to manage the feedback between item IsSelected changes and the SelectAll
        /// property.
        /// </summary>
        private readonly EventCascadeGuard mSelectAllGuard, mItemIsSelectedChangedGuard;
        /// <summary>
        /// Serializes renames, undo, name transformations and path-change handling across their
        /// awaits.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        private readonly IAssetsNameTransformer mAssetsNameTransformer;
        /// <summary>
        /// Blocks the edit button while an item is being edited. It is set from the items'
        /// IsInEditMode notifications.
        /// </summary>
        private bool mIsInEditMode = false;

        private readonly ListCollectionView mAssetsToDisplayCollectionView;
        private readonly ObservableCollectionEx<IBatchRenameAssetsAssetToDisplayViewModel> mSelectedAssets;

        private string mAssetsInTotalCount;
        private string mSelectedCount;
        private bool mSelectAll;
        private string mSearchString;

        private bool mIsProcessing = false;
        private string mProcessingMessage;

        private bool mIsRenameButtonEnabled;
        private bool mIsUndoButtonEnabled;
        private bool mIsEditButtonEnabled;
        private bool mIsRemoveButtonEnabled;
        private bool mIsRefreshButtonEnabled;
    }
}
