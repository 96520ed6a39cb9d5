/*
 * Drives the search page for external files: the user picks folders and options, and a start/stop
 * command builds a search configuration from them, runs it through the parent, then shows the
 * found and relinked counts. The files to look for come from the parent's selection, or from all
 * files when nothing is selected, optionally narrowed to missing files; this list is rebuilt on
 * activation and whenever the missing-only option changes. Folder view models are watched for
 * IsSelected changes, which recompute whether a search can start. On deactivation the folder list
 * is trimmed and saved into the parent's settings, and any running search is cancelled.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using System.Windows.Input;

    using sybelio.Collections;
    using sybelio.Diagnostics;
    using sybelio.Presentation.WPF.Commands;

    using Connecter.IO;
    using Connecter.Services;
    using Connecter.Threading;

    using static Connecter.Analytics;

    internal class SearchExternalFilesViewModel: ExternalFilesViewModelBase
    {
        private readonly ExternalFilesUpdater mExternalFilesUpdater;
        /// <summary>
        /// Files the next search will look for; rebuilt by UpdateExternalFilesToSearch and copied
        /// when a search starts.
        /// </summary>
        private readonly List<ExternalFileViewModel> mSelectedExternalFilesToSearch;
        /// <summary>
        /// Token source of the search in progress; replaced for each search and set to null once
        /// cancelled, so a non-null value marks a search that may still be running.
        /// </summary>
        private CancellationTokenSource mTokenSource;
        private bool mIsSearchingForExternalFiles;

        private readonly ObservableCollectionEx<DirectoryForSearchViewModel> mDirectoriesForSearch;
        /// <summary>
        /// View over mDirectoriesForSearch given to the UI; it shows the same items, so edits go
        /// through the underlying collection.
        /// </summary>
        private readonly ListCollectionView mDirectoriesForSearchCollectionView;

        private bool mAllDirectoriesForSearchSelected;
        private bool mCanStartExternalFilesSearch;

        private DelegateCommand mAddFolderForSearchCommand;
        private DelegateCommand mRemoveFoldersForSearchCommand;
        private DelegateCommand mStartStopSearchCommand;
        private DelegateCommand mSelectAllDirectoriesForSearchCommand;

        private string mSelectedFilesForSearchStatusText = String.Empty;
        private string mSearchFinishedStatusText = String.Empty;

        public SearchExternalFilesViewModel(ManageExternalFilesMainViewModel parent, ExternalFilesUpdater externalFilesUpdater)
            : base(parent)
        {
            mExternalFilesUpdater = externalFilesUpdater;
            mSelectedExternalFilesToSearch = new List<ExternalFileViewModel>();
            mDirectoriesForSearch = new ObservableCollectionEx<DirectoryForSearchViewModel>();
            mDirectoriesForSearchCollectionView = new ListCollectionView(mDirectoriesForSearch);

            mStartStopSearchCommand = new DelegateCommand(StartStopSearchAction, CanStartStopSearch);
            mAddFolderForSearchCommand = new DelegateCommand(AddFolderForSearchAction, CanAddFolderForSearch);
            mRemoveFoldersForSearchCommand = new DelegateCommand(RemoveFolderForSearchAction, CanRemoveFolderForSearch);
            mSelectAllDirectoriesForSearchCommand = new DelegateCommand(SelectAllDirectoriesForSearchAction, CanSelectAllDirectoriesForSearch);
        }

        public override ExternalFilesMenu Menu
        {
            get { return ExternalFilesMenu.Search; }
        }

        public bool IsSearchingForExternalFiles
        {
            get { return mIsSearchingForExternalFiles; }
            private set
            {
                if (mIsSearchingForExternalFiles == value)
                    return;

                mIsSearchingForExternalFiles = value;
                OnPropertyChanged("IsSearchingForExternalFiles");
            }
        }

        public ICollectionView DirectoriesForSearch
        {
            get { return mDirectoriesForSearchCollectionView; }
        }

        public String SelectedFilesForSearchStatusText
        {
            get { return mSelectedFilesForSearchStatusText; }
            set
            {
                if (String.Equals(mSelectedFilesForSearchStatusText, value))
                    return;

                mSelectedFilesForSearchStatusText = value;
                OnPropertyChanged("SelectedFilesForSearchStatusText");
            }
        }

        public String SearchFinishedStatusText
        {
            get { return mSearchFinishedStatusText; }
            set
            {
                if (String.Equals(mSearchFinishedStatusText, value))
                    return;

                mSearchFinishedStatusText = value;
                OnPropertyChanged("SearchFinishedStatusText");
            }
        }

        /// <summary>
        /// The option properties read and write the parent's settings directly, so their values
        /// outlive this view model; they raise change notification even when the value does not
        /// change.
        /// </summary>
        public Boolean SearchInSubfolders
        {
            get { return mParent.Settings.SearchInSubfolders; }
            set
            {
                mParent.Settings.SearchInSubfolders = value;
                OnPropertyChanged("SearchInSubfolders");
            }
        }

        public Boolean RelinkDiscoveredFiles
        {
            get { return mParent.Settings.RelinkDiscoveredFiles; }
            set
            {
                mParent.Settings.RelinkDiscoveredFiles = value;
                OnPropertyChanged("RelinkDiscoveredFiles");
            }
        }

        public Boolean SearchMissingFilesOnly
        {
            get { return mParent.Settings.SearchMissingFilesOnly; }
            set
            {
                mParent.Settings.SearchMissingFilesOnly = value;
                OnPropertyChanged("SearchMissingFilesOnly");

                // Unlike the other options, changing this one rebuilds the file list, because it
                // decides which files qualify.
                OnSearchMissingFilesOnlyChanged();
            }
        }

        private void OnSearchMissingFilesOnlyChanged()
        {
            UpdateExternalFilesToSearch();
        }

        public Boolean UseFirstFoundPaths
        {
            get { return mParent.Settings.UseFirstFoundPaths; }
            set
            {
                mParent.Settings.UseFirstFoundPaths = value;
                OnPropertyChanged("UseFirstFoundPaths");
            }
        }

        public Boolean AllDirectoriesForSearchSelected
        {
            get { return mAllDirectoriesForSearchSelected; }
            set
            {
                if (Object.Equals(mAllDirectoriesForSearchSelected, value))
                    return;

                mAllDirectoriesForSearchSelected = value;
                OnPropertyChanged("AllDirectoriesForSearchSelected");
            }
        }

        public Boolean CanStartExternalFilesSearch
        {
            get { return mCanStartExternalFilesSearch; }
            set
            {
                if (mCanStartExternalFilesSearch == value)
                    return;

                mCanStartExternalFilesSearch = value;
                OnPropertyChanged("CanStartExternalFilesSearch");
            }
        }

        public ICommand AddFolderForSearchCommand
        {
            get { return mAddFolderForSearchCommand; }
        }

        private void AddFolderForSearchAction()
        {
            var path = mParent.FolderBrowserDialog.BrowseForFolder("Select folder");
            // Nothing happens when the dialog returns no path.
            if (!path.IsNullOrEmpty())
            {
                // String.Equals compares ordinally, so paths that differ only in letter case count
                // as different folders.
                if (mDirectoriesForSearch.Any(d => String.Equals(path.FullPath, d.DirectoryFullPath)))
                    return;

                var directoryForSearchViewModel = new DirectoryForSearchViewModel(path.FullPath);
                // Subscribed before the folder joins the list so its later IsSelected changes keep
                // the start state current; new folders start selected.
                directoryForSearchViewModel.PropertyChanged += OnDirectoryForSearchViewModelPropertyChanged;
                directoryForSearchViewModel.IsSelected = true;

                mDirectoriesForSearch.Add(directoryForSearchViewModel);

                // Recomputed after Add, because the refresh counts only folders that are already
                // in the collection.
                RefreshCanStartSearchForExternalFiles();
                AllDirectoriesForSearchSelected = false;
            }
        }

        private Boolean CanAddFolderForSearch()
        {
            return true;
        }

        public ICommand RemoveFoldersForSearchCommand
        {
            get { return mRemoveFoldersForSearchCommand; }
        }

        private void RemoveFolderForSearchAction()
        {
            // Copied to an array first, because removing items while enumerating a query over the
            // same collection would invalidate the enumerator.
            var dirs = mDirectoriesForSearch.Where(d => d.IsSelected).ToArray();

            foreach (var dir in dirs)
            {
                // Deselected while still subscribed, then detached so the removed view model no
                // longer reaches this handler.
                dir.IsSelected = false;
                dir.PropertyChanged -= OnDirectoryForSearchViewModelPropertyChanged;
                mDirectoriesForSearch.Remove(dir);
            }

            // The select-all flag is set only when no folders remain; with folders left it is
            // cleared.
            AllDirectoriesForSearchSelected = !mDirectoriesForSearch.Any();
        }

        private Boolean CanRemoveFolderForSearch()
        {
            return true;
        }

        public ICommand StartStopSearchCommand
        {
            get { return mStartStopSearchCommand; }
        }

        private void StartStopSearchAction()
        {
            TrackFeature(Features.ExternalFiles_StartSearchAction);

            // The same command stops a running search; only the token is signalled here, and the
            // searching flag is not reset in this branch.
            if (IsSearchingForExternalFiles)
            {
                CancelCurrentSearch();
                return;
            }

            // Returns without doing anything when there are no files or no selected folder, since
            // the command itself is always enabled.
            if (!mSelectedExternalFilesToSearch.Any())
                return;

            var directoriesPaths = mDirectoriesForSearch
                .Where(vm => vm.IsSelected)
                .Select(vm => vm.DirectoryFullPath.ToDirectoryPath())
                .ToArray();

            if (!directoriesPaths.Any())
                return;

            // Copied so that rebuilding the file list during the search does not change what the
            // search receives.
            var externalFilesToSearch = mSelectedExternalFilesToSearch.ToArray();
            var searchConfiguration = new FilesSearchConfiguration(directoriesPaths, externalFilesToSearch)
            {
                SearchInSubfolders = SearchInSubfolders,
                RelinkDiscoveredFiles = RelinkDiscoveredFiles,
                UseFirstFoundPaths = UseFirstFoundPaths,
                SearchMissingFilesOnly = SearchMissingFilesOnly,
            };

            // Old results are cleared and the flag is raised before the search starts, so the UI
            // shows a running search at once.
            SearchFinishedStatusText = String.Empty;
            IsSearchingForExternalFiles = true;

            // The result is not awaited here; the continuation lowers the flag and writes the
            // summary from the finished action's counts.
            StartNewSearchAsync(searchConfiguration)
                .CaptureContext()
                .WhenDone((ExternalFilesSearchAction seachAction) =>
                    {
                        IsSearchingForExternalFiles = false;
                        UpdateSearchFinishedStatusText(seachAction);
                    });
        }

        private Boolean CanStartStopSearch()
        {
            return true;
        }

        public ICommand SelectAllDirectoriesForSearchCommand
        {
            get { return mSelectAllDirectoriesForSearchCommand; }
        }

        private void SelectAllDirectoriesForSearchAction()
        {
            foreach (var directoryForSearchViewModel in mDirectoriesForSearch)
                directoryForSearchViewModel.IsSelected = true;
            AllDirectoriesForSearchSelected = true;
        }

        private Boolean CanSelectAllDirectoriesForSearch()
        {
            return true;
        }

        protected override void OnActivated()
        {
            // Folders are loaded from settings only while the list is empty, so later activations
            // keep the in-memory list.
            if (!mDirectoriesForSearch.Any())
            {
                var searchInDirs = mParent.Settings.DirectoriesForSearch;
                foreach (var dir in searchInDirs)
                {
                    var directoryForSearchViewModel = new DirectoryForSearchViewModel(dir.FullPath, dir.IsLocked);
                    directoryForSearchViewModel.PropertyChanged += OnDirectoryForSearchViewModelPropertyChanged;
                    mDirectoriesForSearch.Add(directoryForSearchViewModel);
                }
            }

            // Rebuilt on every activation so the file list follows the parent's current selection.
            UpdateExternalFilesToSearch();
        }

        protected override void OnDeactivated()
        {
            // Keeps every locked folder plus the ten unlocked folders nearest the end of the list.
            // Walking backwards, index counts unlocked folders only, and once ten have been
            // counted each further unlocked folder is marked for removal. Example: 13 unlocked and
            // 2 locked folders give index 0 to 9 for the last ten unlocked ones, so the first
            // three unlocked folders in the list are removed.
            const Int32 MAX_DIRECTORIES_COUNTS = 10;
            var index = 0;
            var toRemove = new List<DirectoryForSearchViewModel>();

            for (var i = mDirectoriesForSearch.Count - 1; i >= 0; i--)
            {
                var dir = mDirectoriesForSearch[i];
                if (dir.IsLocked)
                    continue;

                if (index > MAX_DIRECTORIES_COUNTS - 1)
                    toRemove.Add(dir);

                index++;
            }

            // Removed after the loop so the backward walk sees stable indexes; each folder is
            // unsubscribed before removal.
            foreach (var dir in toRemove)
            {
                dir.PropertyChanged -= OnDirectoryForSearchViewModelPropertyChanged;
                mDirectoriesForSearch.Remove(dir);
            }

            // Saved after trimming, so the settings hold at most ten unlocked folders plus all
            // locked ones, each with its lock state.
            mParent.Settings.DirectoriesForSearch = mDirectoriesForSearch
                .Select(vm => new DirectoryForSearch(vm.DirectoryFullPath, vm.IsLocked))
                .ToArray();

            // Leaving the page stops any running search.
            CancelCurrentSearch();
        }

        /// <summary>
        /// Runs a search without touching IsSearchingForExternalFiles or the status texts, which
        /// only StartStopSearchAction updates.
        /// </summary>
        public Task<ExternalFilesSearchAction> StartNewSilentSearchAsync(FilesSearchConfiguration searchConfiguration)
        {
            return StartNewSearchAsync(searchConfiguration);
        }

        private async Task<ExternalFilesSearchAction> StartNewSearchAsync(FilesSearchConfiguration searchConfiguration)
        {
            // Cancels the previous search first, so only one token source exists at a time and a
            // new search replaces the old one.
            CancelCurrentSearch();

            mTokenSource = new CancellationTokenSource();

            // The action gets this search's token, so CancelCurrentSearch can stop it later.
            var searchAction = new ExternalFilesSearchAction(mParent.FileSystem, mParent.Dispatcher, mExternalFilesUpdater, searchConfiguration, mTokenSource.Token);

            return await mParent.ExecuteActionAsync(searchAction);
        }

        private void CancelCurrentSearch()
        {
            // Does nothing when no token source exists. If Cancel or Dispose throws, the error is
            // logged and swallowed, and the field keeps its old source.
            if (mTokenSource != null)
            {
                try
                {
                    mTokenSource.Cancel();
                    mTokenSource.Dispose();
                    mTokenSource = null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while cancelling search for external files");
                }
            }
        }

        private void UpdateExternalFilesToSearch()
        {
            mSelectedExternalFilesToSearch.Clear();

            // The parent's selection takes priority; with nothing selected, every external file is
            // a candidate.
            var externalFilesCollection = mParent.SelectedExternalFilesInternal.Any()
                ? mParent.SelectedExternalFilesInternal
                : mParent.ExternalFilesInternal;

            if (SearchMissingFilesOnly)
            {
                // Missing-only mode keeps the files whose IsMissingInFS is set; otherwise all
                // candidates are taken.
                var files = externalFilesCollection.Where(f => f.IsMissingInFS).ToArray();
                if (files.Any())
                    mSelectedExternalFilesToSearch.AddRange(files);
            }
            else
            {
                if (externalFilesCollection.Any())
                    mSelectedExternalFilesToSearch.AddRange(externalFilesCollection);
            }

            // Each rebuild refreshes the count text and the start state and clears the previous
            // result, which no longer matches the new list.
            UpdateSelectedFilesToSearchStatusText();
            RefreshCanStartSearchForExternalFiles();
            SearchFinishedStatusText = String.Empty;
        }

        private void UpdateSelectedFilesToSearchStatusText()
        {
            var sb = new StringBuilder();

            // Examples: one missing file gives "Searching for 1 missing file"; in normal mode five
            // files of which two are missing give "Searching for 5 files (2 missing)", and no
            // files give "Searching for 0 files".
            if (SearchMissingFilesOnly)
            {
                sb.AppendFormat("Searching for {0} missing file", mSelectedExternalFilesToSearch.Count);
                if (mSelectedExternalFilesToSearch.Count != 1)
                    sb.Append("s");
            }
            else
            {
                sb.AppendFormat("Searching for {0} file", mSelectedExternalFilesToSearch.Count);
                if (mSelectedExternalFilesToSearch.Count != 1)
                    sb.Append("s");
                var missingCount = mSelectedExternalFilesToSearch.Count(f => f.IsMissingInFS);
                if (missingCount > 0)
                    sb.AppendFormat(" ({0} missing)", missingCount);
            }

            SelectedFilesForSearchStatusText = sb.ToString();
        }

        private void UpdateSearchFinishedStatusText(ExternalFilesSearchAction searchAction)
        {
            var sb = new StringBuilder();

            // Reads the configuration stored on the finished action rather than the current
            // options, so the text matches the search that ran. Example: 3 found in missing-only
            // mode with relinking and 2 relinked gives "3 missing found and 2 relinked"; without
            // either option it is just "3 found".
            sb.AppendFormat("{0}", searchAction.FoundFilesCount);
            if (searchAction.Configuration.SearchMissingFilesOnly)
                sb.Append(" missing");
            sb.Append(" found");

            if (searchAction.Configuration.RelinkDiscoveredFiles)
                sb.AppendFormat(" and {0} relinked", searchAction.RelinkedFilesCount);

            SearchFinishedStatusText = sb.ToString();
        }

        private void RefreshCanStartSearchForExternalFiles()
        {
            // A search needs at least one selected folder and at least one file to look for.
            CanStartExternalFilesSearch = mDirectoriesForSearch.Any(d => d.IsSelected)
                                          && mSelectedExternalFilesToSearch.Any();

            // All returns true on an empty list, so the select-all flag is set when no folders
            // exist.
            AllDirectoriesForSearchSelected = mDirectoriesForSearch.All(d => d.IsSelected);
        }

        private void OnDirectoryForSearchViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter here; other properties of a folder view model are
            // ignored.
            if (e.PropertyName == "IsSelected")
                RefreshCanStartSearchForExternalFiles();
        }
    }

    /// <summary>
    /// This class defines the group of files on which a search operations will be performed. It's composed by a list of <see cref="DirectoryPath"/> 
    /// where the search will be performed and a list of <see cref="ExternalFileViewModel"/> containing all the files the search will looking for.
    /// </summary>
    internal sealed class DirectoriesFilesPair
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoriesFilesPair"/> class.
        /// </summary>
        /// <param name="directoryPath">The directory where the search will be performed. </param>
        /// <param name="files">The files to search in the directory. </param>
        public DirectoriesFilesPair(DirectoryPath directoryPath, IEnumerable<ExternalFileViewModel> files)
            : this(new[] { directoryPath }, files)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoriesFilesPair"/> class.
        /// </summary>
        /// <param name="directoryPaths">The directories where the search will be performed. </param>
        /// <param name="files">The files to search in the directories. </param>
        public DirectoriesFilesPair(IEnumerable<DirectoryPath> directoryPaths, IEnumerable<ExternalFileViewModel> files)
        {
            // The sequences are stored as passed and not enumerated here, so a lazy query would
            // run again on each read.
            DirectoryPaths = directoryPaths;
            Files = files;
        }

        /// <summary>
        /// Gets the directories paths where the search will be performed.
        /// </summary>
        public IEnumerable<DirectoryPath> DirectoryPaths { get; private set; }

        /// <summary>
        /// Gets the files to search in the directories.
        /// </summary>
        public IEnumerable<ExternalFileViewModel> Files { get; private set; }
    }

    /// <summary>
    /// Defines an entity to hold the configuration of a files search.
    /// </summary>
    internal sealed class FilesSearchConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilesSearchConfiguration"/> class.
        /// </summary>
        /// <param name="directoryPaths">The directories where the search will be performed. </param>
        /// <param name="externalFiles">The files to search in the directories. </param>
        public FilesSearchConfiguration(IEnumerable<DirectoryPath> directoryPaths, IEnumerable<ExternalFileViewModel> externalFiles)
            : this(new[] { new DirectoriesFilesPair(directoryPaths, externalFiles) })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilesSearchConfiguration"/> class.
        /// </summary>
        /// <param name="pairs">The directories-files pairs to hold the detailed configuration of the search. </param>
        public FilesSearchConfiguration(IEnumerable<DirectoriesFilesPair> pairs)
        {
            // The convenience constructor reaches this one with a single pair covering all folders
            // and files; the search options are set afterwards through the properties.
            DirectoriesFilesPairs = pairs;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the search will be done in the subfolders of the directories.
        /// </summary>
        public Boolean SearchInSubfolders { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the found files will be relinked after the search.
        /// </summary>
        public Boolean RelinkDiscoveredFiles { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the search will return just the first file found.
        /// </summary>
        public Boolean UseFirstFoundPaths { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the search will be performed for missing files only.
        /// </summary>
        public Boolean SearchMissingFilesOnly { get; set; }

        /// <summary>
        /// Gets the directories-files pairs that hold the detailed configuration of the search.
        /// </summary>
        public IEnumerable<DirectoriesFilesPair> DirectoriesFilesPairs { get; private set; }
    }
}
