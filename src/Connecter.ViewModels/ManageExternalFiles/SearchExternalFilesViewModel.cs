/*
 * Drives the search panel for external files. It keeps a list of folders to search, builds the set
 * of files to look for from the parent's selection, and runs a cancellable search action through
 * the parent. It listens to each folder view model, so checking or unchecking a folder recomputes
 * whether a search can start. Activation loads folders from settings and rebuilds the file set;
 * deactivation trims unlocked folders, writes the list back to settings and cancels any search.
 * Only one search holds a live token at a time, because every start cancels and replaces the
 * shared token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.IO;
using Connecter.Services;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ManageExternalFiles {
	internal class SearchExternalFilesViewModel : ExternalFilesViewModelBase {
		private readonly ExternalFilesUpdater mExternalFilesUpdater;

		/// <summary>
		/// Files the next search will look for; rebuilt by UpdateExternalFilesToSearch.
		/// </summary>
		private readonly List<ExternalFileViewModel> mSelectedExternalFilesToSearch;

		/// <summary>
		/// Token source of the running search, or null when none; replaced on each start and
		/// disposed on cancel.
		/// </summary>
		private CancellationTokenSource mTokenSource;
		private bool mIsSearchingForExternalFiles;
		private string mSelectedFilesForSearchStatusText = string.Empty;
		private string mSearchFinishedStatusText = string.Empty;

		private readonly ObservableCollectionEx<DirectoryForSearchViewModel> mDirectoriesForSearch;
		private readonly ListCollectionView mDirectoriesForSearchCollectionView;
		private bool mAllDirectoriesForSearchSelected;

		public override ExternalFilesMenu Menu {
			get { return ExternalFilesMenu.Search; }
		}

		public bool IsSearchingForExternalFiles {
			get { return mIsSearchingForExternalFiles; }
			private set {
				if ( mIsSearchingForExternalFiles == value )
					return;

				mIsSearchingForExternalFiles = value;
				OnPropertyChanged( nameof( IsSearchingForExternalFiles ) );
			}
		}

		public System.ComponentModel.ICollectionView DirectoriesForSearch {
			get { return mDirectoriesForSearchCollectionView; }
		}

		public string SelectedFilesForSearchStatusText {
			get { return mSelectedFilesForSearchStatusText; }
			set {
				if ( string.Equals( mSelectedFilesForSearchStatusText, value ) )
					return;

				mSelectedFilesForSearchStatusText = value; OnPropertyChanged( nameof( SelectedFilesForSearchStatusText ) );
			}
		}

		public string SearchFinishedStatusText {
			get { return mSearchFinishedStatusText; }
			set {
				if ( string.Equals( mSearchFinishedStatusText, value ) )
					return;

				mSearchFinishedStatusText = value; OnPropertyChanged( nameof( SearchFinishedStatusText ) );
			}
		}

		/// <summary>
		/// Stored in the parent's settings provider rather than in a field here, and with no
		/// equality check, so a change is raised on every set.
		/// </summary>
		public bool SearchInSubfolders {
			get { return mParent.SettingsProvider.SearchInSubfolders; }
			set {
				mParent.SettingsProvider.SearchInSubfolders = value;
				OnPropertyChanged( nameof( SearchInSubfolders ) );
			}
		}

		public bool RelinkDiscoveredFiles {
			get { return mParent.SettingsProvider.RelinkDiscoveredFiles; }
			set {
				mParent.SettingsProvider.RelinkDiscoveredFiles = value;
				OnPropertyChanged( nameof( RelinkDiscoveredFiles ) );
			}
		}

		public bool SearchMissingFilesOnly {
			get { return mParent.SettingsProvider.SearchMissingFilesOnly; }
			set {
				mParent.SettingsProvider.SearchMissingFilesOnly = value;
				OnPropertyChanged( nameof( SearchMissingFilesOnly ) );

				// Changing this filter rebuilds the file set, which also updates the status text
				// and clears the finished-search summary.
				OnSearchMissingFilesOnlyChanged();
			}
		}

		private void OnSearchMissingFilesOnlyChanged() {
			UpdateExternalFilesToSearch();
		}

		public bool UseFirstFoundPaths {
			get { return mParent.SettingsProvider.UseFirstFoundPaths; }
			set {
				mParent.SettingsProvider.UseFirstFoundPaths = value;
				OnPropertyChanged( nameof( UseFirstFoundPaths ) );
			}
		}

		public bool AllDirectoriesForSearchSelected {
			get { return mAllDirectoriesForSearchSelected; }
			set {
				if ( Equals( mAllDirectoriesForSearchSelected, value ) )
					return;

				mAllDirectoriesForSearchSelected = value;
				OnPropertyChanged( nameof( AllDirectoriesForSearchSelected ) );
			}
		}

		private bool mCanStartExternalFilesSearch;

		public bool CanStartExternalFilesSearch {
			get { return mCanStartExternalFilesSearch; }
			set {
				if ( mCanStartExternalFilesSearch == value )
					return;

				mCanStartExternalFilesSearch = value;
				OnPropertyChanged( nameof( CanStartExternalFilesSearch ) );
			}
		}

		private readonly DelegateCommand mAddFolderForSearchCommand;

		public ICommand AddFolderForSearchCommand {
			get { return mAddFolderForSearchCommand; }
		}

		/// <summary>
		/// async void because it runs as a command handler, so exceptions are caught here. A folder
		/// whose path is already in the list is ignored.
		/// </summary>
		private async void AddFolderForSearchAction() {
			try {
				var directoryPath = await mParent.FolderBrowserDialog.BrowseForFolderAsync( "Select folder" );
				if ( directoryPath.IsNotNullOrEmpty() ) {
					if ( !mDirectoriesForSearch.Any( d => directoryPath == d.DirectoryFullPath ) ) {
						var directoryForSearchVM = new DirectoryForSearchViewModel( directoryPath );
						directoryForSearchVM.PropertyChanged += OnDirectoryForSearchViewModelPropertyChanged;
						directoryForSearchVM.IsSelected = true;
						mDirectoriesForSearch.Add( directoryForSearchVM );

						// Refreshed again after Add, because the IsSelected change above raised
						// its event before the folder was in the list.
						RefreshCanStartSearchForExternalFiles();
						AllDirectoriesForSearchSelected = false;
					}
				}
			} catch ( Exception e ) {
				// Logging runs on a worker task, so the handler does not wait on it.
				Task.Run( () => {
					Log.Error( e, "Error while adding folder for search" );
				} );
			}
		}

		private bool CanAddFolderForSearch() {
			return true;
		}

		private readonly DelegateCommand mRemoveFoldersForSearchCommand;

		public ICommand RemoveFoldersForSearchCommand {
			get { return mRemoveFoldersForSearchCommand; }
		}

		/// <summary>
		/// Selected folders are copied to an array first, because the loop removes items from the
		/// collection it would otherwise be enumerating. Each folder is unchecked and unsubscribed
		/// before removal, and once the list is empty the all-selected flag becomes true.
		/// </summary>
		private void RemoveFolderForSearchAction() {
			var selectedDirectoriesForSearch = mDirectoriesForSearch.Where( d => d.IsSelected ).ToArray();

			foreach ( var d in selectedDirectoriesForSearch ) {
				d.IsSelected = false;
				d.PropertyChanged -= OnDirectoryForSearchViewModelPropertyChanged;
				mDirectoriesForSearch.Remove( d );
			}

			AllDirectoriesForSearchSelected = !mDirectoriesForSearch.Any();
		}

		private bool CanRemoveFolderForSearch() {
			return true;
		}

		private readonly DelegateCommand mStartStopSearchCommand;

		public ICommand StartStopSearchCommand {
			get { return mStartStopSearchCommand; }
		}

		/// <summary>
		/// Works as a toggle. While a search runs it cancels that search. Otherwise it starts one,
		/// but does nothing if there are no files or no checked folders.
		/// </summary>
		private void StartStopSearchAction() {
			Analytics.TrackFeature( Analytics.Features.ExternalFiles_StartSearchAction );

			if ( IsSearchingForExternalFiles ) {
				CancelCurrentSearch();
			} else {
				if ( !mSelectedExternalFilesToSearch.Any() )
					return;

				var directoryPaths = mDirectoriesForSearch.Where( vm => vm.IsSelected ).Select( vm => vm.DirectoryFullPath ).ToArray();
				if ( !directoryPaths.Any() )
					return;

				// The files are copied to an array, so later rebuilds of the file list do not
				// change the running search.
				var externalFilesToSearch = mSelectedExternalFilesToSearch.ToArray();

				var searchConfiguration =
					new FilesSearchConfiguration( directoryPaths, externalFilesToSearch ) {
						SearchInSubfolders = SearchInSubfolders,
						RelinkDiscoveredFiles = RelinkDiscoveredFiles,
						UseFirstFoundPaths = UseFirstFoundPaths,
						SearchMissingFilesOnly = SearchMissingFilesOnly,
					};

				SearchFinishedStatusText = string.Empty;
				IsSearchingForExternalFiles = true;

				// When the action completes, the callback clears the searching flag and fills in
				// the summary from the finished action.
				StartNewSearchAsync( searchConfiguration )
					.CaptureContext()
					.WhenDone( seachAction => {
						IsSearchingForExternalFiles = false;

						UpdateSearchFinishedStatusText( seachAction );
					} );
			}
		}

		private bool CanStartStopSearch() {
			return true;
		}

		private readonly DelegateCommand mSelectAllDirectoriesForSearchCommand;

		public ICommand SelectAllDirectoriesForSearchCommand {
			get { return mSelectAllDirectoriesForSearchCommand; }
		}

		private void SelectAllDirectoriesForSearchAction() {
			foreach ( var d in mDirectoriesForSearch ) {
				d.IsSelected = true;
			}

			AllDirectoriesForSearchSelected = true;
		}

		private bool CanSelectAllDirectoriesForSearch() {
			return true;
		}

		public SearchExternalFilesViewModel( ManageExternalFilesMainViewModel parent, ExternalFilesUpdater externalFilesUpdater ) : base( parent ) {
			mExternalFilesUpdater = externalFilesUpdater;
			mSelectedExternalFilesToSearch = new List<ExternalFileViewModel>();
			mDirectoriesForSearch = new ObservableCollectionEx<DirectoryForSearchViewModel>();
			mDirectoriesForSearchCollectionView = new ListCollectionView( mDirectoriesForSearch );
			mStartStopSearchCommand = new DelegateCommand( StartStopSearchAction, CanStartStopSearch );
			mAddFolderForSearchCommand = new DelegateCommand( AddFolderForSearchAction, CanAddFolderForSearch );
			mRemoveFoldersForSearchCommand = new DelegateCommand( RemoveFolderForSearchAction, CanRemoveFolderForSearch );
			mSelectAllDirectoriesForSearchCommand = new DelegateCommand( SelectAllDirectoriesForSearchAction, CanSelectAllDirectoriesForSearch );
		}

		/// <summary>
		/// Folders are loaded from settings only when the list is empty, so on reactivation the
		/// list already in memory is kept. The file set is rebuilt on every activation from the
		/// parent's current selection.
		/// </summary>
		protected override void OnActivated() {
			if ( !mDirectoriesForSearch.Any() ) {
				var directoriesForSearch = mParent.SettingsProvider.DirectoriesForSearch;
				foreach ( var directoryForSearch in directoriesForSearch ) {
					var directoryForSearchVM = new DirectoryForSearchViewModel( directoryForSearch.FullPath.ToDirectoryPath(), directoryForSearch.IsLocked );
					directoryForSearchVM.PropertyChanged += OnDirectoryForSearchViewModelPropertyChanged;
					mDirectoriesForSearch.Add( directoryForSearchVM );
				}
			}

			UpdateExternalFilesToSearch();
		}

		protected override void OnDeactivated() {
			// Walks the list from the end and keeps the last ten unlocked folders, queuing earlier
			// unlocked ones for removal. Locked folders are kept and are not counted. Example:
			// with 12 unlocked folders, indexes 11 down to 2 are the ten kept, so the folders at
			// indexes 1 and 0 are removed.
			var shouldQueueForRemove = 0;
			var toRemove = new List<DirectoryForSearchViewModel>();
			for ( int i = mDirectoriesForSearch.Count - 1; i >= 0; i-- ) {
				var directoryForSearchVM = mDirectoriesForSearch[i];
				if ( !directoryForSearchVM.IsLocked ) {
					if ( shouldQueueForRemove > 9 ) {
						toRemove.Add( directoryForSearchVM );
					}

					shouldQueueForRemove++;
				}
			}

			foreach ( var directoryForSearchVM in toRemove ) {
				directoryForSearchVM.PropertyChanged -= OnDirectoryForSearchViewModelPropertyChanged;
				mDirectoriesForSearch.Remove( directoryForSearchVM );
			}

			// The trimmed list, with its lock flags, is written back to the settings that
			// OnActivated reads from.
			mParent.SettingsProvider.DirectoriesForSearch = mDirectoriesForSearch
				.Select( vm => new DirectoryForSearch( vm.DirectoryFullPath.FullPath, vm.IsLocked ) )
				.ToArray();

			CancelCurrentSearch();
		}

		/// <summary>
		/// Starts a search without the command path, so it skips the guards, the status texts and
		/// the searching flag that StartStopSearchAction sets.
		/// </summary>
		public Task<ExternalFilesSearchAction> StartNewSilentSearchAsync( FilesSearchConfiguration searchConfiguration ) {
			return StartNewSearchAsync( searchConfiguration );
		}

		private async Task<ExternalFilesSearchAction> StartNewSearchAsync( FilesSearchConfiguration searchConfiguration ) {
			// The previous search is cancelled first, and the new action is given the token of a
			// fresh source.
			CancelCurrentSearch();

			mTokenSource = new CancellationTokenSource();
			var externalFilesSearchAction = new ExternalFilesSearchAction( mParent.FileSystem, mParent.Dispatcher, mExternalFilesUpdater, searchConfiguration, mTokenSource.Token );
			await mParent.ExecuteActionAsync( externalFilesSearchAction );

			return externalFilesSearchAction;
		}

		private void CancelCurrentSearch() {
			// Setting the source to null after disposal marks that no search is running, so a
			// repeated call does nothing.
			if ( mTokenSource != null ) {
				try {
					mTokenSource.Cancel();
					mTokenSource.Dispose();

					mTokenSource = null;
				} catch ( Exception e ) {
					Log.Error( e, "Error while cancelling search for external files" );
				}
			}
		}

		/// <summary>
		/// Uses the parent's selected files, or all files when none are selected. With
		/// SearchMissingFilesOnly on, it keeps only the files missing from the file system.
		/// Example: 5 selected files with 2 missing gives 2 files with the filter on and 5 with it
		/// off.
		/// </summary>
		private void UpdateExternalFilesToSearch() {
			mSelectedExternalFilesToSearch.Clear();

			var selectedExternalFilesInternal = mParent.SelectedExternalFilesInternal.Any() ? mParent.SelectedExternalFilesInternal : mParent.ExternalFilesInternal;
			if ( SearchMissingFilesOnly ) {
				var missingSelectedExternalFiles = selectedExternalFilesInternal.Where( f => f.IsMissingInFS ).ToArray();
				if ( missingSelectedExternalFiles.Any() ) {
					mSelectedExternalFilesToSearch.AddRange( missingSelectedExternalFiles );
				}
			} else {
				if ( selectedExternalFilesInternal.Any() ) {
					mSelectedExternalFilesToSearch.AddRange( selectedExternalFilesInternal );
				}
			}

			UpdateSelectedFilesToSearchStatusText();
			RefreshCanStartSearchForExternalFiles();

			SearchFinishedStatusText = string.Empty;
		}

		/// <summary>
		/// Example: 3 files with 1 missing and the filter off gives "Searching for 3 files (1
		/// missing)". 1 file with the filter on gives "Searching for 1 missing file". A count of
		/// zero still takes the plural.
		/// </summary>
		private void UpdateSelectedFilesToSearchStatusText() {
			var sb = new StringBuilder();
			if ( SearchMissingFilesOnly ) {
				sb.AppendFormat( "Searching for {0} missing file", mSelectedExternalFilesToSearch.Count );
				if ( mSelectedExternalFilesToSearch.Count != 1 ) {
					sb.Append( "s" );
				}
			} else {
				sb.AppendFormat( "Searching for {0} file", mSelectedExternalFilesToSearch.Count );
				if ( mSelectedExternalFilesToSearch.Count != 1 ) { sb.Append( "s" ); }
				var missingFilesCount = mSelectedExternalFilesToSearch.Count( f => f.IsMissingInFS );
				if ( missingFilesCount > 0 ) {
					sb.AppendFormat( " ({0} missing)", missingFilesCount );
				}
			}

			SelectedFilesForSearchStatusText = sb.ToString();
		}

		/// <summary>
		/// Reads the options from the action's own configuration, not from the current settings.
		/// Example: 4 found with missing-only and relinking both on, and 3 relinked, gives "4
		/// missing found and 3 relinked".
		/// </summary>
		private void UpdateSearchFinishedStatusText( ExternalFilesSearchAction searchAction ) {
			var sb = new StringBuilder();
			sb.AppendFormat( "{0}", searchAction.FoundFilesCount );
			if ( searchAction.Configuration.SearchMissingFilesOnly ) {
				sb.Append( " missing" );
			}

			sb.Append( " found" );
			if ( searchAction.Configuration.RelinkDiscoveredFiles ) {
				sb.AppendFormat( " and {0} relinked", searchAction.RelinkedFilesCount );
			}

			SearchFinishedStatusText = sb.ToString();
		}

		/// <summary>
		/// A search can start only when at least one folder is checked and at least one file is
		/// queued. On an empty folder list, All returns true, so the all-selected flag becomes
		/// true.
		/// </summary>
		private void RefreshCanStartSearchForExternalFiles() {
			CanStartExternalFilesSearch = mDirectoriesForSearch.Any( d => d.IsSelected ) && mSelectedExternalFilesToSearch.Any();
			AllDirectoriesForSearchSelected = mDirectoriesForSearch.All( d => d.IsSelected );
		}

		/// <summary>
		/// Only selection changes matter here; other property changes on a folder are ignored.
		/// </summary>
		private void OnDirectoryForSearchViewModelPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
			if ( e.PropertyName == nameof( DirectoryForSearchViewModel.IsSelected ) ) {
				RefreshCanStartSearchForExternalFiles();
			}
		}
	}

	/// <summary>
	/// Groups folders with the files to look for in them. The single-path constructor wraps the
	/// path in a one-element array.
	/// </summary>
	internal sealed class DirectoriesFilesPair {
		public IEnumerable<DirectoryPath> DirectoryPaths { get; private set; }
		public IEnumerable<ExternalFileViewModel> Files { get; private set; }

		public DirectoriesFilesPair( DirectoryPath directoryPath, IEnumerable<ExternalFileViewModel> files ) : this( new[] { directoryPath }, files ) { }

		public DirectoriesFilesPair( IEnumerable<DirectoryPath> directoryPaths, IEnumerable<ExternalFileViewModel> files ) {
			DirectoryPaths = directoryPaths;
			Files = files;
		}
	}

	/// <summary>
	/// Options plus folder-and-file groups for one search. The two-argument constructor makes a
	/// single group that pairs every folder with every file, which is how StartStopSearchAction
	/// builds it.
	/// </summary>
	internal sealed class FilesSearchConfiguration {
		public bool SearchInSubfolders { get; set; }
		public bool RelinkDiscoveredFiles { get; set; }
		public bool UseFirstFoundPaths { get; set; }
		public bool SearchMissingFilesOnly { get; set; }
		public IEnumerable<DirectoriesFilesPair> DirectoriesFilesPairs { get; private set; }

		public FilesSearchConfiguration( IEnumerable<DirectoryPath> directoryPaths, IEnumerable<ExternalFileViewModel> externalFiles ) : this( new[] { new DirectoriesFilesPair( directoryPaths, externalFiles ) } ) { }

		public FilesSearchConfiguration( IEnumerable<DirectoriesFilesPair> pairs ) {
			DirectoriesFilesPairs = pairs;
		}
	}
}
