/*
 * Presents duplicate-asset finder results as groups of result view models plus a flat, filterable
 * list of the same results, and keeps a set of selected results in step with search filtering,
 * select-all and file deletions. The constructor builds both collection views, wires the commands,
 * starts the asynchronous group load and registers for ItemDeletedFromFS messages. Changes to
 * SearchString and SelectAll come back through this object's own PropertyChanged handler, which
 * refilters or reselects, while result view models report IsSelected changes through
 * OnResultViewModelProperty. Two EventCascadeGuard instances wrap the selection-changing code
 * paths. OnDispose unhooks handlers, cancels loading, disposes groups and saves the window size
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.Components.Lightbox;
using Connecter.Components.MultiImageViewer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    /// <summary>
    /// Holds both the grouped results (ResultsGroupViewModels) and a flattened list
    /// (ResultsToDisplay); each has a ListCollectionView whose filter reads SearchString, so views
    /// must be refreshed whenever the search or the set of results changes.
    /// </summary>
    internal class DuplicateAssetsFinderResultsViewModel : BaseViewModel, IDuplicateAssetsFinderResultsViewModel
    {
        /// <summary>
        /// Pause awaited before loading each group's results in LoadGroups.
        /// </summary>
        private const double LoadDelayInMilliseconds = 5;

        /// <summary>
        /// Cancelled only in OnDispose; LoadGroups checks it before each group, so loading ends at
        /// the next group boundary after disposal.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource = new();
         
        /// <summary>
        /// Used as Guard around the select-all reselection and as ActivateFor when
        /// HandleIsSelectedChanged turns SelectAll off.
        /// </summary>
        private readonly EventCascadeGuard mSelectAllGuard;
        /// <summary>
        /// Used as Guard inside HandleIsSelectedChanged and as ActivateFor around bulk IsSelected
        /// writes in ClearSelection and RefreshResultsToDisplayCollectionView.
        /// </summary>
        private readonly EventCascadeGuard mItemIsSelectedChangedGuard;

        private readonly DuplicateAssetsFinderMainViewModel mParent;
        private readonly IDispatcherService mDispatcherService;
        private readonly IDeleteItemsApplicationService mDeleteItemsApplicationService;
        private readonly IMultiImageViewerPresenterService mMultiImageViewerPresenterService;
        
        /// <summary>
        /// Wraps ResultsToDisplay; its filter is ShouldShowViewModelToDisplay, and HasDuplicates
        /// reads through it, so it counts only visible results.
        /// </summary>
        private readonly ListCollectionView mResultsToDisplayCollectionView; 
        
        /// <summary>
        /// Changes raise OnSelectedResultsCollectionChangedEventHandler, which updates HasSelected
        /// and CanCompareAssets.
        /// </summary>
        private readonly ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel> mSelectedResults;
        private readonly ListCollectionView mResultsGroupsCollectionView;
         
        private TimeSpan mTimeInterval;
         
        private bool mSelectAll;
        private string mSearchString;
        private bool mIsLoading;
        private bool mCanCompareAssets;
         
        internal ILightboxPresenterService LightBox { get; private set; }

        internal DuplicateAssetsFinderSettingsProvider SettingsProvider { get; private set; }

        public int WindowWidth 
        { 
            get => SizeViewModel.WindowWidth;
            set => SizeViewModel.WindowWidth = value;
        }

        public int WindowHeight
        {
            get => SizeViewModel.WindowHeight;
            set => SizeViewModel.WindowHeight = value;
        }

        public int WindowMinWidth
        {
            get => SizeViewModel.WindowMinWidth;
            set => SizeViewModel.WindowWidth = value;
        }

        public int WindowMinHeight
        {
            get => SizeViewModel.WindowMinHeight;
            set => SizeViewModel.WindowHeight = value;
        }
        

        public DuplicateAssetsFinderResultsSizeViewModel SizeViewModel { get; private set; }
         
        public ObservableCollectionEx<DuplicateAssetsFinderResultsGroupViewModel> ResultsGroupViewModels { get; private set; }

        public ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel> ResultsToDisplay { get; private set; }

        public ICollectionView ResultsToDisplayCollectionView => mResultsToDisplayCollectionView;
        
        /// <summary>
        /// Builds a new list from all groups on each access, ignoring the search filter; callers
        /// that loop over it while changing selection work on this snapshot.
        /// </summary>
        private System.Collections.Generic.List<IDuplicateAssetsFinderResultsGroupResultViewModel> AllResults => ResultsGroupViewModels.SelectMany(r=>r.Results).ToList();
        
        public ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel> SelectedResults => mSelectedResults;
        
        public ICollectionView ResultsGroupsCollectionView => mResultsGroupsCollectionView;
        
        public DuplicateAssetsFinderSettingsViewModel SettingsViewModel => mParent.SettingsViewModel;

         
        public bool IsTimeIntervalVisible { get; private set; }

        public string TimeInterval => $"Time: {mTimeInterval.ToString()}";

        /// <summary>
        /// Counts duplicates across every group regardless of the current search, unlike
        /// HasDuplicates, which only looks at filtered results.
        /// </summary>
        public string DuplicateAssetsCount => $"{AllResults.Count(r=>r.ContentType == ComparisonResultAssetContentType.Duplicate)} duplicate assets";
        
        public string AssetsInTotalCount
        {
            get
            {
                var count = 0;
                foreach (var vm in ResultsGroupViewModels)
                {
                    count += vm.Results.Count;
                }

                return $"{count.ToString()} assets";
            }
        }

        public string SelectedCount => $"{mSelectedResults.Count()} selected";
        
        public bool HasSelected => mSelectedResults.Count() > 0;

        /// <summary>
        /// Reads the filtered flat view, so a search that hides every duplicate makes this false
        /// even when DuplicateAssetsCount is above zero.
        /// </summary>
        public bool HasDuplicates
        {
            get
            {
                var allResults = mResultsToDisplayCollectionView.Cast<IDuplicateAssetsFinderResultsGroupResultViewModel>();
                return allResults.Any(r=>r.ContentType == ComparisonResultAssetContentType.Duplicate);
            }
        }
        
        /// <summary>
        /// Setting this raises PropertyChanged, which OnPropertyChangedEventHandler turns into
        /// HandleSelectAllSettingChanged.
        /// </summary>
        public bool SelectAll
        {
            get => mSelectAll;
            set
            {
                if (mSelectAll == value)
                {
                    return; 
                }
                mSelectAll = value;
                OnPropertyChanged(nameof(SelectAll));
            }
        }

        
        
        /// <summary>
        /// The comparison ignores case, so changing "Photo" to "photo" raises no change and does
        /// not refilter; a real change runs HandleFilterChanged through
        /// OnPropertyChangedEventHandler.
        /// </summary>
        public string SearchString
        {
            get => mSearchString;
            set
            {
                if (string.Equals(mSearchString, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                mSearchString = value;
                OnPropertyChanged(nameof(SearchString));
            }
        }

        public bool IsLoading
        {
            get => mIsLoading; 
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        
        public DelegateCommand RemoveSelectedAssetsCommand { get; private set; }

        
        
        private void RemoveSelectedAssetsCommandAction()
        {
            RemoveSelectedAssets();
        }

        public DelegateCommand CompareAssetsCommand { get; private set; }

        /// <summary>
        /// Paths that the multi-image viewer reports it cannot show are dropped before the viewer
        /// opens, so it receives only the showable subset of the selection.
        /// </summary>
        private void CompareAssetsCommandAction()
        {
            var selectedPaths = mSelectedResults
                .Select(vm => vm.FilePath)
                .Where(p => mMultiImageViewerPresenterService.CanShow(p))
                .ToArray();
                
            mMultiImageViewerPresenterService.Show(selectedPaths);
        }

        public bool CanCompareAssets
        {
            get => mCanCompareAssets;
            set
            {
                if (mCanCompareAssets == value)
                {
                    return;
                }

                mCanCompareAssets = value;
                OnPropertyChanged(nameof(CanCompareAssets));
            }
        }

        public DelegateCommand SelectAllCommand { get; private set; }

        private void SelectAllCommandAction()
        {
            SelectAll = true;
        }

        public DelegateCommand ClearSearchStringCommand { get; private set; }

        private void ClearSearchStringCommandAction()
        {
            SearchString = string.Empty;
        }

        public DuplicateAssetsFinderResultsViewModel(
            DuplicateAssetsFinderMainViewModel parent, 
            IEnumerable<DuplicateAssetsFinderResultsGroup> resultsGroups, 
            DuplicateAssetsFinderSettingsProvider settingsProvider,
            IDispatcherService dispatcherService,
            IPreviewsGenerator previewsGenerator,
            IMultiImageViewerPresenterService multiImageViewerPresenterService,
            ILightboxPresenterService lightboxPresenterService,
            IDeleteItemsApplicationService deleteItemsApplicationService,
            TimeSpan timeInterval)
        {
            mParent = parent;
            mTimeInterval = timeInterval;
            SettingsProvider = settingsProvider;
            mDispatcherService = dispatcherService;
            LightBox = lightboxPresenterService;
            mDeleteItemsApplicationService = deleteItemsApplicationService;
            mMultiImageViewerPresenterService = multiImageViewerPresenterService;
            
            mSelectAllGuard = new EventCascadeGuard();
            mItemIsSelectedChangedGuard = new EventCascadeGuard();
            
            // The flat list and its view are created before LoadGroups runs, because
            // AddFlattenResult appends into ResultsToDisplay.
            ResultsToDisplay = new ();
            mResultsToDisplayCollectionView = new ListCollectionView(ResultsToDisplay);
            mResultsToDisplayCollectionView.Filter = obj => ShouldShowViewModelToDisplay((IDuplicateAssetsFinderResultsGroupResultViewModel)obj);
            
          
            ResultsGroupViewModels = new();
            mResultsGroupsCollectionView = new ListCollectionView(ResultsGroupViewModels);
            mResultsGroupsCollectionView.Filter = obj => ShouldShowViewModel((DuplicateAssetsFinderResultsGroupViewModel)obj); 
                
            mSelectedResults = new ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel>();
            // Subscribing to its own PropertyChanged routes SearchString and SelectAll changes
            // into the filtering and selection logic.
            mSelectedResults.CollectionChanged += OnSelectedResultsCollectionChangedEventHandler;
            PropertyChanged += OnPropertyChangedEventHandler;
     
            
            RemoveSelectedAssetsCommand = new DelegateCommand(RemoveSelectedAssetsCommandAction);
            ClearSearchStringCommand = new DelegateCommand(ClearSearchStringCommandAction);
            SelectAllCommand = new DelegateCommand(SelectAllCommandAction);
            CompareAssetsCommand = new DelegateCommand(CompareAssetsCommandAction);
             
            // LoadGroups is async void, so the constructor continues and returns while group
            // results are still loading; IsLoading reflects that state.
            LoadGroups(resultsGroups, previewsGenerator);

            var windowSettings = GetWindowSettings();
            SizeViewModel = new DuplicateAssetsFinderResultsSizeViewModel();
            SizeViewModel.Initialize(windowSettings);

            // Lets the view model drop results whose files are deleted, including those removed
            // through RemoveSelectedAssets.
            MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedInFSDomainEventHandler);
        }

        /// <summary>
        /// Falls back to DuplicateAssetsFinderWindowSettings.Default() when reading the stored
        /// settings throws (logged) or returns null, so SizeViewModel always gets a settings
        /// object.
        /// </summary>
        private DuplicateAssetsFinderWindowSettings GetWindowSettings()
        {
            DuplicateAssetsFinderWindowSettings result = null;

            try
            {
                result = SettingsProvider.DuplicateAssetsFinderWindowSettings;
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while reading duplicate assets finder window settings"); 
            }

            if (result == null)
            {
                result = DuplicateAssetsFinderWindowSettings.Default();
            }

            return result;
        }

        /// <summary>
        /// Creates every group view model first, then loads each group's results in turn with a
        /// short delay before each; counts are refreshed only when all groups finish.
        /// </summary>
        private async void LoadGroups(IEnumerable<DuplicateAssetsFinderResultsGroup> resultsGroups, IPreviewsGenerator previewsGenerator)
        {
            var cancellationToken = mCancellationTokenSource.Token;

            try
            {
                IsLoading = true;
                 
                foreach (var resultGroup in resultsGroups)
                {
                    ResultsGroupViewModels.Add(
                        new DuplicateAssetsFinderResultsGroupViewModel(this, resultGroup, previewsGenerator));
                }

                // Cancellation is checked before each group, so a group already loading completes
                // and the loop stops before the next one.
                foreach (var vm in ResultsGroupViewModels)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(TimeSpan.FromMilliseconds(LoadDelayInMilliseconds));
                    await vm.LoadResultsAsync();
                }

                // Skipped when loading is cancelled or throws, so the count labels keep their
                // earlier values in that case.
                RefreshDuplicateAssetsCount();
                RefreshAssetsInTotalCount();
                
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading groups");
            }
            finally
            {
                IsLoading = false;
            }

            // Runs after loading ends, whether it completed, was cancelled or failed, so
            // ShowPreviews changes are handled only from then on.
            SettingsViewModel.PropertyChanged += OnSettingsViewModelPropertyChangedEventHandler;
        }

        /// <summary>
        /// Adds one result to the flat list and re-evaluates HasDuplicates; it does not add to any
        /// group.
        /// </summary>
        internal void AddFlattenResult(DuplicateAssetsFinderResultsGroupResultViewModel result)
        {
            ResultsToDisplay.Add(result);
            RefreshHasDuplicates();
        }
        
        /// <summary>
        /// Filter for group rows: refreshes the group's own results view first so its count
        /// reflects the current search, then hides the group only when a search is active and none
        /// of its results pass it.
        /// </summary>
        private bool ShouldShowViewModel(DuplicateAssetsFinderResultsGroupViewModel vm)
        {
            vm.RefreshResultsCollectionView();

            if(StringUtil.IsNullOrEmpty(SearchString))
            {
                return true;
            }

            var currentFound = vm.ResultsCollectionView.Cast<DuplicateAssetsFinderResultsGroupResultViewModel>().Count();

            return currentFound > 0;
        }

        /// <summary>
        /// Filter for the flat list: with no search every result shows, a result with an empty
        /// FileName always shows, otherwise the result's own ShouldShowViewModel decides.
        /// </summary>
        private bool ShouldShowViewModelToDisplay(IDuplicateAssetsFinderResultsGroupResultViewModel vm)
        {
            if(StringUtil.IsNullOrEmpty(SearchString))
            {
                return true;
            }

            if (StringUtil.IsNullOrEmpty(vm.FileName))
            {
                return true;
            }

            return vm.ShouldShowViewModel();
        }
         
        /// <summary>
        /// Sends the selected file paths to the delete service; view models are not removed here,
        /// and failures are only logged.
        /// </summary>
        internal async void RemoveSelectedAssets()
        {
            if (mSelectedResults.Count == 0)
            {
                return;
            }

            var selectedItems = mSelectedResults.Select(r => r.FilePath).ToArray();
            try
            {
                await mDeleteItemsApplicationService.DeleteAsync(selectedItems);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while deleting selected assets");
            }
        }

        /// <summary>
        /// Forwards the setting to each group only when ShowPreviews becomes true; turning it off
        /// makes no call.
        /// </summary>
        private void HandleShowPreviewsSettingChanged()
        {
            if (SettingsViewModel.ShowPreviews)
            {
                foreach (var groupViewModel in ResultsGroupViewModels)
                {
                    groupViewModel.ShowPreviewsChanged(SettingsViewModel.ShowPreviews);
                }
            }
        }

        /// <summary>
        /// Selection is fixed up before the views refresh, so hidden results are deselected first
        /// and the refresh then restores only what is still selected.
        /// </summary>
        private void HandleFilterChanged()
        {
            FixupSelectionOnFilterChanged();
            RefreshResultsToDisplayCollectionView();
            RefreshHasDuplicates();
        }
         
        /// <summary>
        /// Clears the selection, then walks the filtered flat view: with SelectAll on, only visible
        /// Duplicate results are selected; with it off, every visible result is deselected.
        /// </summary>
        private void HandleSelectAllSettingChanged()
        {
            mSelectAllGuard.Guard(() =>
            {
                ClearSelection();
            
                foreach (DuplicateAssetsFinderResultsGroupResultViewModel resultVM in ResultsToDisplayCollectionView)
                {
                    resultVM.IsSelected = SelectAll && (resultVM.ContentType == ComparisonResultAssetContentType.Duplicate);
                }
            });

            RefreshSelectedCount(); 
        }

        /// <summary>
        /// Keeps mSelectedResults in step with one result's IsSelected; deselecting any result
        /// while SelectAll is on sets SelectAll to false inside the select-all guard's ActivateFor.
        /// </summary>
        private void HandleIsSelectedChanged(DuplicateAssetsFinderResultsGroupResultViewModel vm)
        {
            mItemIsSelectedChangedGuard.Guard(() =>
            {
                if (vm.IsSelected)
                {
                    mSelectedResults.Add(vm);
                }
                else
                {
                    mSelectedResults.Remove(vm);
                     
                    if (SelectAll)
                    {
                        mSelectAllGuard.ActivateFor(() =>
                        {
                            SelectAll = false;
                        });
                    }
                }

                RefreshSelectedCount();
            });
        }

        /// <summary>
        /// With SelectAll on, every result is reselected to exactly the visible Duplicate ones;
        /// with it off, hidden results are deselected and visible selections stay.
        /// </summary>
        private void FixupSelectionOnFilterChanged()
        {
            if (SelectAll)
            {
                foreach (var resultViewModel in AllResults)
                {
                    resultViewModel.IsSelected = resultViewModel.ShouldShowViewModel() && (resultViewModel.ContentType == ComparisonResultAssetContentType.Duplicate);
                }
            }
            else
            { 
                foreach (var resultViewModel in AllResults)
                {
                    if (!resultViewModel.ShouldShowViewModel())
                    {
                        resultViewModel.IsSelected = false;
                    }
                }
            }

            RefreshSelectedCount();
        }

        /// <summary>
        /// IsSelected is cleared per item under the selection guard, then the list is emptied in
        /// one step so the loop does not change the collection it is enumerating.
        /// </summary>
        private void ClearSelection()
        {
            mItemIsSelectedChangedGuard.ActivateFor(() =>
            {
                foreach (var resultsGroupResultVM in mSelectedResults)
                {
                    resultsGroupResultVM.IsSelected = false;
                }

                mSelectedResults.Clear();
            });
        }

        private void Refresh()
        {
            RefreshResultsToDisplayCollectionView();
            RefreshHasDuplicates();
            RefreshDuplicateAssetsCount();
            RefreshAssetsInTotalCount();
            RefreshSelectedCount();
        }

        /// <summary>
        /// When something is selected, the selection is snapshot into a set, cleared, the views
        /// refreshed, then restored for results that still exist in a group; all of this runs under
        /// the selection guard so the restores do not go through HandleIsSelectedChanged's Guard
        /// path.
        /// </summary>
        private void RefreshResultsToDisplayCollectionView()
        {
            if (mSelectedResults.Any())
            {
                var selectedResults = new HashSet<IDuplicateAssetsFinderResultsGroupResultViewModel>(mSelectedResults);
                
                mItemIsSelectedChangedGuard.ActivateFor(() =>
                {
                    foreach (var resultVM in selectedResults)
                    {
                        resultVM.IsSelected = false;
                    }

                    mResultsGroupsCollectionView.Refresh();
                    mResultsToDisplayCollectionView.Refresh();
                    
                    foreach (var resultVM in AllResults)
                    {
                        resultVM.IsSelected = selectedResults.Contains(resultVM);
                    }
                });
            }
            else
            {
                mResultsGroupsCollectionView.Refresh();
                mResultsToDisplayCollectionView.Refresh();
            }
        }

        private void RefreshHasDuplicates()
        {
            OnPropertyChanged(nameof(HasDuplicates));
        }

        private void RefreshDuplicateAssetsCount()
        {
            OnPropertyChanged(nameof(DuplicateAssetsCount));
        }
        
        private void RefreshAssetsInTotalCount()
        {
            OnPropertyChanged(nameof(AssetsInTotalCount));
        }

        private void RefreshSelectedCount()
        {
            OnPropertyChanged(nameof(SelectedCount));
        }

        /// <summary>
        /// Comparing is allowed only when the selected count is within the viewer's min/max range
        /// and every selected path can be shown; e.g. three selected with one unshowable gives 2
        /// showable, 2 != 3, so false.
        /// </summary>
        private void RefreshCanCompareAssets()
        {
            var multiViewerRange = new IntegerRange(mMultiImageViewerPresenterService.MinImagesCount, mMultiImageViewerPresenterService.MaxImagesCount);
            if (multiViewerRange.IsNotInRange(mSelectedResults.Count))
            {
                CanCompareAssets = false;
            }
            else
            {
                var canShowResultsCount = mSelectedResults.Count(v => mMultiImageViewerPresenterService.CanShow(v.FilePath));

                CanCompareAssets = (canShowResultsCount == mSelectedResults.Count && multiViewerRange.IsInRange(canShowResultsCount));
            }
        }
        
        /// <summary>
        /// Position among filtered groups; groups hidden by the search are not in the view.
        /// </summary>
        internal int GetResultsGroupIndex(DuplicateAssetsFinderResultsGroupViewModel groupViewModel)
        {
            return mResultsGroupsCollectionView.IndexOf(groupViewModel);
        }

        /// <summary>
        /// Entry point for result view models to report property changes; only IsSelected is acted
        /// on.
        /// </summary>
        internal void OnResultViewModelProperty(DuplicateAssetsFinderResultsGroupResultViewModel vm, string propertyName)
        {
            if (propertyName == nameof(vm.IsSelected))
            {
                HandleIsSelectedChanged(vm);
            }
        }

        /// <summary>
        /// Routes this object's own property changes: SearchString triggers refiltering, SelectAll
        /// triggers reselection.
        /// </summary>
        private void OnPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchString))
            {
                HandleFilterChanged();
            }
            else if (e.PropertyName == nameof(SelectAll))
            {
                HandleSelectAllSettingChanged();
            }
        }

        /// <summary>
        /// Runs on application idle and only handles a deleted file that is currently selected: it
        /// deselects that result, removes it from its group and the flat view, removes the group if
        /// it becomes empty, then refreshes all counts and views.
        /// </summary>
        private void OnItemDeletedInFSDomainEventHandler(ItemDeletedFromFS evnt)
        {
            mDispatcherService.OnApplicationIdle(() =>
            {
                try
                {
                    var resultVM = mSelectedResults
                        .Where(r => r.FilePath == evnt.ItemFilePath)
                        .FirstOrDefault();
                    
                    if (resultVM != null)
                    {
                        resultVM.IsSelected = false;

                        var groupVM = ResultsGroupViewModels
                            .Where(r => r.Results.Contains(resultVM))
                            .FirstOrDefault();

                        if (groupVM != null)
                        {
                            groupVM.Results.Remove(resultVM);
                            mResultsToDisplayCollectionView.Remove(resultVM);
                            if (groupVM.Results.Count == 0)
                            {
                                ResultsGroupViewModels.Remove(groupVM);
                            }
                        }

                        Refresh();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged via Task.Run rather than inline.
                    Task.Run(() => Log.Error(ex, "Error while removing view model from deleted item"));
                }
            });
        }
        
        private void OnSettingsViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(DuplicateAssetsFinderSettingsViewModel.ShowPreviews))
            {
                HandleShowPreviewsSettingChanged();
            }
        }

        /// <summary>
        /// Any add, remove or clear of the selection updates HasSelected and re-evaluates
        /// CanCompareAssets.
        /// </summary>
        private void OnSelectedResultsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasSelected));
            RefreshCanCompareAssets();
        }

        /// <summary>
        /// Unhooks the message and settings handlers, stops LoadGroups, clears the selection and
        /// disposes the groups before saving the current window size.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            
            MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(OnItemDeletedInFSDomainEventHandler);

            SettingsViewModel.PropertyChanged -= OnSettingsViewModelPropertyChangedEventHandler;
            mCancellationTokenSource.Cancel();
            
            mSelectedResults.Clear();
            
            foreach (DuplicateAssetsFinderResultsGroupViewModel groupViewModel in ResultsGroupViewModels)
            {
                groupViewModel.Dispose();
            }
            ResultsGroupViewModels.Clear();

            // Window settings are read from SizeViewModel after the groups are cleared, so the
            // stored size reflects the window at disposal.
            SettingsProvider.DuplicateAssetsFinderWindowSettings = SizeViewModel.GetDuplicateAssetsFinderWindowSettings();
        }
    }
}
