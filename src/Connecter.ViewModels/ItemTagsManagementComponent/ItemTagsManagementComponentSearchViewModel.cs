/*
 * Holds the tag search text and turns edits of it into searches over the root tag container, whose
 * results replace the first level of the shared tag tree. A non-empty value set on SearchString
 * goes to the search helper's delayed path. An empty value or disposal stops searching, while
 * StartSearchCommand and RefreshSearchResults take the immediate path. PerformSearch is the
 * callback given to the helper: it cancels the previous container search, enters search mode if it
 * is not already active, and publishes results only when its token was not cancelled.
 * SearchModeEntered and SearchModeExited fire when IsSearchActive changes, and SearchFinished
 * fires after each published result.
 */
using System;
using System.Threading;
using System.Windows.Input;
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.ViewModels;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal class ItemTagsManagementComponentSearchViewModel : BaseViewModel
    {
        #region Public Properties

        /// <summary>
        /// Set to true by PerformSearch and back to false only by StopSearch; it gates the mode
        /// events so each fires once per transition.
        /// </summary>
        public bool IsSearchActive { get; private set; }

        public bool HasSearchString
        {
            get { return !SearchString.IsNullOrEmpty(); }
        }

        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                // Skipping equal values keeps a repeated assignment from restarting the search or
                // raising change notifications.
                if(string.Equals(mSearchString, value)) return;

                OnPropertyChanging("SearchString");
                mSearchString = value;
                OnPropertyChanged("SearchString");
                // HasSearchString is computed from the text, so its change is announced together
                // with the text's.
                OnPropertyChanged("HasSearchString");
                // Runs after the field is stored, because it reads SearchString to decide whether
                // to search or stop.
                OnSearchStringChanged();
            }
        }

        private void OnSearchStringChanged()
        {
            if(SearchString.IsNullOrEmpty())
            {
                StopSearch();
            }
            else
            {
                StartDelayedSearch(SearchString);
            }
        }

        #endregion

        #region Commands

        public ICommand ClearSearchCommand
        {
            get { return mClearSearchCommand; }
        }

        private void ClearSearchAction()
        {
            // Going through the setter means clearing also stops any search and leaves search
            // mode.
            SearchString = string.Empty;
        }

        public ICommand StartSearchCommand
        {
            get { return mStartSearchCommand; }
        }

        private void StartSearchAction()
        {
            // An explicit search request with an empty box leaves search mode instead of searching
            // for nothing.
            if(SearchString.IsNullOrEmpty())
            {
                StopSearch();
                return;
            }

            StartImmediateSearch(SearchString);
        }

        #endregion

        #region Events

        public event EventHandler SearchModeEntered;

        public event EventHandler SearchModeExited;

        public event EventHandler SearchFinished;

        #endregion

        #region Construction

        public ItemTagsManagementComponentSearchViewModel(TagsTreeViewModel treeViewModel, IRootTagsContainer rootTagsContainer)
        {
            mTreeViewModel = treeViewModel;
            mRootTagsContainer = rootTagsContainer;
            mClearSearchCommand = new DelegateCommand(ClearSearchAction);
            mStartSearchCommand = new DelegateCommand(StartSearchAction);

            // The helper receives PerformSearch as its callback; this class reaches the search
            // only through the helper's start and cancel calls.
            mSearchHelper = new SearchHelper(PerformSearch);
        }

        #endregion

        #region Public Methods

        public void ClearSearchString()
        {
            SearchString = string.Empty;
        }

        public void RefreshSearchResults()
        {
            StartImmediateSearch(SearchString);
        }

        public void StartImmediateSearch(string searchString)
        {
            mSearchHelper.StartImmediateSearch(searchString);
        }

        public void StartDelayedSearch(string searchString)
        {
            mSearchHelper.StartDelayedSearch(searchString);
        }

        #endregion

        #region Searching

        /// <summary>
        /// Cancels both a pending delayed search and a running container search before leaving
        /// search mode, so a result still in flight is dropped by its token check.
        /// </summary>
        private void StopSearch()
        {
            mSearchHelper.CancelDelayedSearch();
            CancelSearchInContainer();
            if(IsSearchActive)
            {
                IsSearchActive = false;
                RaiseSeachModeExited();
            }
        }

        private void CancelSearchInContainer()
        {
            // Null means no container search is running; the field is cleared so a second cancel
            // does nothing.
            if(mSearchCancellation != null)
            {
                mSearchCancellation.Cancel();
                mSearchCancellation = null;
            }
        }

        /// <summary>
        /// async void because it is handed out as a callback, so the exception handler below is the
        /// only place its failures end up.
        /// </summary>
        private async void PerformSearch(string searchString)
        {
            // Each new search cancels the one before it, so only the newest search can publish
            // results.
            CancelSearchInContainer();

            if(!IsSearchActive)
            {
                IsSearchActive = true;
                RaiseSearchModeEntered();
            }

            // The token is kept in a local because the field may be replaced by a newer search, or
            // nulled by StopSearch, while this one awaits.
            mSearchCancellation = new CancellationTokenSource();
            var cancellationToken = mSearchCancellation.Token;

            try
            {
                var searchResults = await mRootTagsContainer.SearchTagsAsync(searchString, cancellationToken);

                // A search cancelled while awaiting, for example because the text changed again,
                // drops its results instead of replacing the tree.
                if(!cancellationToken.IsCancellationRequested)
                {
                    var topLevelNodeViewModels = TagTreeNodeViewModelFactory.CreateAsTreeViewForSearch(mTreeViewModel, searchString, searchResults);
                    mTreeViewModel.SetFirstLevelTags(topLevelNodeViewModels);
                    RaiseSearchFinished();
                }
            }
            catch(Exception ex)
            {
                // Failures are only logged; the tree keeps whatever it showed before.
                Log.Error(ex, "Error while searching in tags");
            }
        }

        #endregion

        #region Events

        private void RaiseSearchModeEntered()
        {
            var eventHandler = SearchModeEntered;
            if(eventHandler != null) eventHandler(this, EventArgs.Empty);
        }

        private void RaiseSeachModeExited()
        {
            var eventHandler = SearchModeExited;
            if(eventHandler != null) eventHandler(this, EventArgs.Empty);
        }

        private void RaiseSearchFinished()
        {
            var eventHandler = SearchFinished;
            if(eventHandler != null) eventHandler(this, EventArgs.Empty);
        }

        #endregion

        #region Disposable

        protected override void OnDispose()
        {
            base.OnDispose();
            // Cancels pending and running searches and, if search mode was active, raises
            // SearchModeExited one last time.
            StopSearch();
        }

        #endregion

        #region Data Members

        private readonly SearchHelper mSearchHelper;
        private readonly TagsTreeViewModel mTreeViewModel;
        private readonly IRootTagsContainer mRootTagsContainer;

        /// <summary>
        /// Source of the running container search's token; null when none is running.
        /// </summary>
        private CancellationTokenSource mSearchCancellation;

        private string mSearchString;

        private DelegateCommand mClearSearchCommand;
        private DelegateCommand mStartSearchCommand;

        #endregion
    }
}
