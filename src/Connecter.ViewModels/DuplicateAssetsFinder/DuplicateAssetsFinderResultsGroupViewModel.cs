/*
 * Builds the view model for one group of duplicate-finder results. LoadResultsAsync feeds the
 * group's results through a batch processor, and OnBatchLoadedAsync wraps each result in a result
 * view model and appends it to Results. Results is shown through a ListCollectionView whose filter
 * reads the parent's SearchString, so the parent must call RefreshResultsCollectionView after that
 * string changes. Creating each result view model also registers it with the parent, so the parent
 * and this group hold the same item instances. Disposing the group disposes every item that
 * derives from BaseViewModel.
 */
namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Data;

    using global::Connecter.Components;
    using global::Connecter.Components.DuplicateAssetsFinder;
    using global::Connecter.Model;

    using sybelio.Collections;

    internal class DuplicateAssetsFinderResultsGroupViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Batch size passed to the batch processor for each call of OnBatchLoadedAsync.
        /// </summary>
        private const int BatchSize = 5;
        /// <summary>
        /// Pause before each batch is added, so the UI thread gets a chance to render between
        /// batches.
        /// </summary>
        private const double BatchLoadDelayInMilliseconds = 10;

        #endregion

        #region Variables

        /// <summary>
        /// This is needed for creating new ResultViewModel [IDuplicateAssetsFinderResultsGroupResultViewModel]
        /// </summary>
        private readonly IPreviewsGenerator mPreviewsGenerator;
        /// <summary>
        /// This is needed only for getting SearchString and ShowPreviews. Alternatively this could be made pulled from a Parent object
        /// </summary>
        private readonly DuplicateAssetsFinderResultsViewModel mParent;

        /// <summary>
        /// Collection of DuplicateAssetsFinderResult that represent a single Duplicate Search result
        /// </summary>
        private readonly DuplicateAssetsFinderResultsGroup mGroup;

        private readonly ListCollectionView mResultsCollectionView;
        #endregion

        #region Constructors

        public DuplicateAssetsFinderResultsGroupViewModel(
            DuplicateAssetsFinderResultsViewModel parent,
            DuplicateAssetsFinderResultsGroup resultsGroup,
            IPreviewsGenerator previewsGenerator)
        {
            this.mParent = parent;
            this.mGroup = resultsGroup;
            this.mPreviewsGenerator = previewsGenerator;
            
            this.Results = new ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel>();

            this.mResultsCollectionView = new ListCollectionView(this.Results);
            // The filter casts each item to the concrete result view model, so every item added to
            // Results must be that type; ShowPreviewsChanged relies on the same cast.
            this.mResultsCollectionView.Filter = obj => this.ShouldShowViewModel((DuplicateAssetsFinderResultsGroupResultViewModel)obj);
        }
        #endregion

        #region Properties

        public ObservableCollectionEx<IDuplicateAssetsFinderResultsGroupResultViewModel> Results { get; private set; }

        public ICollectionView ResultsCollectionView => this.mResultsCollectionView;

        #endregion

        #region Public Methods

        /// <summary>
        /// Load results and create ViewModels for each of them.
        /// </summary>
        [SuppressMessage("Microsoft.VisualStudio.Threading.Analyzers", "VSTHRD100:Avoid async void methods", Justification = "Not sure exactly when to consider using void Async methods...")]
        public async Task LoadResultsAsync()
        {
            // A group without matches leaves Results empty and creates no result view models.
            if (!this.mGroup.HasMatches)
                return;
            
            int batchSize = BatchSize;
            // Resuming on the captured context keeps additions to Results on the thread that
            // started the load, which the bound collection view needs.
            await SameSyncContextAsyncCollectionBatchProcessor.Create<DuplicateAssetsFinderResult>(
                batchSize,
                this.mGroup.Results,
                this.OnBatchLoadedAsync).ExecuteAsync().ConfigureAwait(continueOnCapturedContext: true);
        }

        public void RefreshResultsCollectionView()
        {
            // The filter does not re-run by itself when SearchString changes; this re-evaluates it
            // for every item in Results.
            this.mResultsCollectionView.Refresh();
        }

        internal void ShowPreviewsChanged(bool showPreviews)
        {
            foreach (DuplicateAssetsFinderResultsGroupResultViewModel item in this.Results)
            {
                item.ShowPreviewsChanged(showPreviews);
            }
        }

        /// <summary>
        /// Determinnes whether result item should be visible in the SearchPreview DataGrid
        /// </summary>
        private bool ShouldShowViewModel(DuplicateAssetsFinderResultsGroupResultViewModel vm)
        {
            // An empty search string or an empty file name shows the item; otherwise the file name
            // must contain the search string, compared ignoring case.
            return this.mParent.SearchString.IsNullOrEmpty() || vm.FileName.IsNullOrEmpty() || vm.ShouldShowViewModel();
        }
        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();

            // Similar to keepers do
            foreach (BaseViewModel viewModel in this.Results.OfType<BaseViewModel>().ToList())
            {
                viewModel.Dispose();
            }
        }

        private async Task OnBatchLoadedAsync(IReadOnlyList<DuplicateAssetsFinderResult> batch)
        {
            // So it doesnt take a lot of time to load
            await Task.Delay(TimeSpan.FromMilliseconds(BatchLoadDelayInMilliseconds)).ConfigureAwait(continueOnCapturedContext: true);

            foreach (DuplicateAssetsFinderResult result in batch)
            {
                // Each constructor call also adds the new item to the parent's flat list of
                // results.
                this.Results.Add(new DuplicateAssetsFinderResultsGroupResultViewModel(this.mParent, this, result, this.mPreviewsGenerator));
            }
        }
    }
}
