using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Linq;
using sybelio.Presentation.WPF.Commands;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels
{
	/// <summary>
	/// The folders tree of the main area: one root node per root repository of the root
	/// repositories container, children loaded by the nodes on expand, and the selected node kept
	/// in step with the current state service's selected repository. In search mode the first
	/// level holds the search results as flat rows.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IRepositoriesView))]
	[ExportViewModel("RepositoriesTreeViewModel")]
	public partial class RepositoriesTreeViewModel : TreeBaseViewModel<IRepository>, IRepositoriesTreeViewModel, IRepositoriesView, IConfigurableSelectionHolder
	{
		private readonly ITreeAdapter<IRepository> mWrappedObjectTreeAdapter;
		private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
		private readonly IPermissionsManager mPermissionsManager;
		private readonly RepositoriesTreeState mTreeState;
		private readonly EventCascadeGuard mNodeIsSelectedChangedGuard;
		private readonly List<RepositoriesTreeNodeViewModelBase> mMarkedNodes;
		private CancellationTokenSource mSearchTokenSource;
		private RepositoriesTreeNodeViewModelBase mLastMarkedNode;
		private SelectionHolderSelectionMode mSelectionMode;
		private RepositoriesSortMode mSortMode;
		private bool mIsSearching;
		private bool mIsInEditMode;

		#region Navigation Properties

		internal IRepositoriesManager RepositoriesManager { get; private set; }
		internal ICurrentStateService CurrentStateService { get; private set; }
		internal ISettingsManager SettingsManager { get; private set; }
		internal IDispatcherService Dispatcher { get; private set; }
		internal IMessageDialog MessageDialog { get; private set; }
		internal IMessageMediator MessageMediator { get; private set; }
		internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }
		internal IArchivesApplicationService ArchivesApplicationService { get; private set; }
		internal ICopyMoveFilesApplicationService CopyMoveFilesApplicationService { get; private set; }
		internal IRepositoriesApplicationService RepositoriesApplicationService { get; private set; }

		#endregion

		internal RepositoriesTreeNodeComparer Comparer { get; private set; }

		public RepositoriesTreeSearchViewModel Search { get; private set; }

		/// <summary>
		/// Changing the sort mode re-sorts the whole tree.
		/// </summary>
		public RepositoriesSortMode SortMode
		{
			get { return mSortMode; }
			set
			{
				if (mSortMode == value)
					return;
				mSortMode = value;
				Comparer.SortMode = value;
				OnPropertyChanged(nameof(SortMode));
				RefreshTreeView(true);
			}
		}

		internal bool ShowHiddenFolders
		{
			get { return SettingsManager.ShowHiddenFolders; }
		}

		/// <summary>
		/// The global folder names ignore list, read again when that setting changes.
		/// </summary>
		internal FilesFilter ExludeFoldersFilter
		{
			get
			{
				if (mExludeFoldersFilter == null)
					mExludeFoldersFilter = FilesFilter.FromString(SettingsManager.GlobalFolderNamesIgnoreList);
				return mExludeFoldersFilter;
			}
		}

		private FilesFilter mExludeFoldersFilter;

		/// <summary>
		/// Set by the node being renamed; keys are not forwarded to the nodes meanwhile.
		/// </summary>
		internal bool IsInEditMode
		{
			get { return mIsInEditMode; }
			set { mIsInEditMode = value; }
		}

		public bool IsSearching
		{
			get { return mIsSearching; }
			private set
			{
				if (mIsSearching == value)
					return;
				mIsSearching = value;
				OnPropertyChanged(nameof(IsSearching));
			}
		}

		#region IConfigurableSelectionHolder

		/// <summary>
		/// In mark mode clicks mark nodes instead of selecting the current repository.
		/// </summary>
		public SelectionHolderSelectionMode SelectionMode
		{
			get { return mSelectionMode; }
			set
			{
				if (mSelectionMode == value)
					return;
				mSelectionMode = value;
				if (value == SelectionHolderSelectionMode.Select)
					UnmarkAll();
				OnPropertyChanged(nameof(SelectionMode));
				foreach (var root in GetTypedFirstLevel())
					root.RefreshIsInMarkOnlyModeInHierarchy();
			}
		}

		internal IReadOnlyList<IRepositoriesTreeNodeViewModel> MarkedNodes
		{
			get { return mMarkedNodes.ToArray(); }
		}

		public IReadOnlyList<IMarkable> MarkedItems
		{
			get { return mMarkedNodes.ToArray(); }
		}

		public void UnmarkAll()
		{
			foreach (var node in mMarkedNodes.ToArray())
				node.IsMarked = false;
			mLastMarkedNode = null;
		}

		public void MarkRange(IMarkable from, IMarkable to)
		{
			new RepositoriesTreeMarkInRangeHelper(mFirstLevelCollectionView).MarkRange(from, to);
		}

		#endregion

		#region Constructor

		[ImportingConstructor]
		public RepositoriesTreeViewModel([Import(AllowDefault = true)] IRepositoriesManager repositoriesManager,
		                                 [Import(AllowDefault = true)] IRootRepositoriesContainer rootRepositoriesContainer,
		                                 [Import(AllowDefault = true)] ICurrentStateService currentStateService,
		                                 [Import(AllowDefault = true)] ISettingsManager settingsManager,
		                                 [Import(AllowDefault = true)] IDispatcherService dispatcher,
		                                 [Import(AllowDefault = true)] IMessageDialog messageDialog,
		                                 [Import(AllowDefault = true)] IMessageMediator messageMediator,
		                                 [Import(AllowDefault = true)] IPermissionsManager permissionsManager,
		                                 [Import(AllowDefault = true)] ITreeAdapter<IRepository> wrappedObjectTreeAdapter,
		                                 [Import(AllowDefault = true)] IDragDropDataObjectManager dragDropDataObjectManager,
		                                 [Import(AllowDefault = true)] IArchivesApplicationService archivesApplicationService,
		                                 [Import(AllowDefault = true)] ICopyMoveFilesApplicationService copyMoveFilesApplicationService,
		                                 [Import(AllowDefault = true)] IRepositoriesApplicationService repositoriesApplicationService)
		{
			RepositoriesManager = repositoriesManager;
			mRootRepositoriesContainer = rootRepositoriesContainer;
			CurrentStateService = currentStateService;
			SettingsManager = settingsManager;
			Dispatcher = dispatcher;
			MessageDialog = messageDialog;
			MessageMediator = messageMediator;
			mPermissionsManager = permissionsManager;
			mWrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
			DragDropDataObjectManager = dragDropDataObjectManager;
			ArchivesApplicationService = archivesApplicationService;
			CopyMoveFilesApplicationService = copyMoveFilesApplicationService;
			RepositoriesApplicationService = repositoriesApplicationService;

			// The dispatcher is set on a static member, so every repository node shares this one.
			RepositoriesTreeNodeViewModelBase.DispatcherService = dispatcher;

			mTreeState = new RepositoriesTreeState();
			mNodeIsSelectedChangedGuard = new EventCascadeGuard();
			mMarkedNodes = new List<RepositoriesTreeNodeViewModelBase>();
			mSortMode = RepositoriesSortMode.ByNameAscending;
			Comparer = new RepositoriesTreeNodeComparer { SortMode = mSortMode };
			mFirstLevelCollectionView.CustomSort = Comparer;
			mFirstLevelCollectionView.Filter = FilterRootNode;

			mRootRepositoriesContainer.RootRepositoriesLoaded += OnRootRepositoriesLoadedEventHandler;
			mRootRepositoriesContainer.RootRepositoriesAdded += OnRootRepositoriesAddedEventHandler;
			mRootRepositoriesContainer.RootRepositoriesRemoved += OnRootRepositoriesRemovedEventHandler;

			CurrentStateService.SelectedRepositoryChanged += OnCurrentStateServiceSelectedRepositoryChangedEventHandler;
			CurrentStateService.RepositoriesSearchModeEntered += OnCurrentStateServiceRepositoriesSearchModeEnteredEventHandler;
			CurrentStateService.RepositoriesSearchModeExited += OnCurrentStateServiceRepositoriesSearchModeExitedEventHandler;
			SettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
			MessageMediator.RegisterHandler(MediatorActionMessages.RefreshRepositories, () => RefreshTreeView(true));
			MessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

			Search = new RepositoriesTreeSearchViewModel(this, messageMediator);
			CompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction, CanCompleteDrop);

			if (mRootRepositoriesContainer.AreRootRepositoriesLoaded)
				InitializeCollection();
		}

		#endregion

		#region IRepositoriesTreeViewModel

		/// <summary>
		/// Keys go to the selected node (arrows, clipboard shortcuts); F2 renames it. Nothing is
		/// forwarded while a node is being renamed.
		/// </summary>
		public void OnKeyPressed(KeyEventArgs e)
		{
			if (IsInEditMode)
				return;

			var selected = GetSelectedNode();
			if (selected == null)
				return;

			if (e.Key == Key.F2)
			{
				selected.IsInEditMode = true;
				e.Handled = true;
				return;
			}

			e.Handled = selected.OnKeyDown(e);
		}

		/// <summary>
		/// A click on the empty part of the tree ends the marking of nodes.
		/// </summary>
		public void OnMouseDown(MouseButtonEventArgs e)
		{
			if (SelectionMode == SelectionHolderSelectionMode.MarkOnly && Keyboard.Modifiers == ModifierKeys.None)
				UnmarkAll();
		}

		#endregion

		#region IRepositoriesView

		public IRepository SelectedRepository
		{
			get { return CurrentStateService.SelectedRepository; }
		}

		public bool IsRepositoryPathContained(DirectoryPath repositoryPath)
		{
			return RepositoriesManager.ContainsPath(repositoryPath);
		}

		public void SelectRepository(IRepository repository)
		{
			CurrentStateService.SelectedRepository = repository;
		}

		/// <summary>
		/// Walks down from the root that holds the path, loading and expanding every folder on the
		/// way, and selects the folder when asked to.
		/// </summary>
		public async Task<ExpandRepositoryResult> ExpandRepositoryAsync(DirectoryPath repositoryPath, ExpandRepositoryOptions options)
		{
			try
			{
				var node = GetTypedFirstLevel().FirstOrDefault(n => n.WrappedObject.DirectoryPath.IsEqualToOrParentOf(repositoryPath));
				if (node == null)
					return RepositoriesManager.ContainsPath(repositoryPath) ? ExpandRepositoryResult.NotVisibleInView : ExpandRepositoryResult.NotFound;

				while (!node.WrappedObject.DirectoryPath.Equals(repositoryPath))
				{
					await node.LoadChildenAsync();
					if (!node.IsExpanded)
						node.IsExpanded = true;

					var child = node.FindChildWithDirectoryPathOrParentOf(repositoryPath);
					if (child == null)
					{
						if (!node.WrappedObject.Elements().Any(r => r.DirectoryPath.IsEqualToOrParentOf(repositoryPath)))
							return ExpandRepositoryResult.NotFound;
						return ExpandRepositoryResult.NotVisibleInView;
					}
					node = child;
				}

				if (options.SelectWhenExpanded)
					CurrentStateService.SelectedRepository = node.WrappedObject;
				node.EnsureVisible();
				return ExpandRepositoryResult.Successful;
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while expanding repository {0}", repositoryPath));
				return ExpandRepositoryResult.FailedWithUnexpectedError;
			}
		}

		#endregion

		#region Drop on the tree

		/// <summary>
		/// Folders dropped from outside the program (Explorer) onto the tree itself, not onto one of
		/// its folders, become new root folders. A drop on a folder goes to that folder's node.
		/// </summary>
		public ICommand CompleteDropCommand { get; private set; }

		private bool CanCompleteDrop(DataObject data)
		{
			IDropList dropList;
			return !DataObjectService.ContainsRepository(data)
			       && !DragDropDataObjectManager.IsDataObjectFromThisApplication(data)
			       && DragDropDataObjectManager.TryGetDropList(data, out dropList)
			       && dropList.ContainsDirectories;
		}

		private async void CompleteDropAction(DataObject data)
		{
			try
			{
				IDropList dropList;
				if (CanCompleteDrop(data) && DragDropDataObjectManager.TryGetDropList(data, out dropList))
					await RepositoriesApplicationService.AddRootRepositoriesAsync(dropList.Directories.ToArray());
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while adding dropped root folders"));
			}
		}

		#endregion

		#region Called by the nodes

		internal bool CheckPermissionsAndNotifyUserIfNot(string permissionId)
		{
			if (mPermissionsManager == null || mPermissionsManager.HasPermissionsFor(permissionId))
				return true;

			MessageDialog.ShowError("You don't have permissions to perform this action", "OK");
			return false;
		}

		/// <summary>
		/// Re-sorts and re-filters the first level and, with includeChildren, every loaded node.
		/// </summary>
		internal void RefreshTreeView(bool includeChildren)
		{
			Comparer.IsInSearchMode = IsInSearchMode;
			mFirstLevelCollectionView.Refresh();
			if (!includeChildren)
				return;

			foreach (var node in mTreeAdapter.DescendantsAndSelf(mFirstLevel).OfType<RepositoriesTreeNodeViewModelBase>())
				node.RefreshChildrenCollectionView();
		}

		internal void OnNodeIsExpandedChanged(RepositoriesTreeNodeViewModelBase node)
		{
			mTreeState.UpdateOrAddIsExpanded(node);
		}

		internal void OnNodeIsMarkedChanged(RepositoriesTreeNodeViewModelBase node)
		{
			if (node.IsMarked)
			{
				if (!mMarkedNodes.Contains(node))
					mMarkedNodes.Add(node);
				mLastMarkedNode = node;
			}
			else
			{
				mMarkedNodes.Remove(node);
			}
		}

		internal void OnRootNodeIsHiddenChanged(RepositoriesTreeNodeViewModelBase node)
		{
			mFirstLevelCollectionView.Refresh();
			// A root that is filtered out is no valid selection target any more.
			if (node.IsSelected && !mFirstLevelCollectionView.Contains(node))
				CurrentStateService.SelectedRepository = null;
		}

		/// <summary>
		/// A child folder was added below a loaded node: a folder created through the placeholder
		/// row is selected once it arrives.
		/// </summary>
		internal void RepositoryAdded(RepositoriesTreeNodeViewModelBase parent, IRepository child)
		{
			if (mPendingNewRepositoryPath != null && child.DirectoryPath.Equals(mPendingNewRepositoryPath))
			{
				mPendingNewRepositoryPath = null;
				CurrentStateService.SelectedRepository = child;
			}
		}

		private DirectoryPath mPendingNewRepositoryPath;

		/// <summary>
		/// Shows a placeholder row in edit mode below the parent; leaving edit mode confirms it.
		/// </summary>
		internal void BeginAddNewRepository(RepositoriesTreeNodeViewModelBase parent)
		{
			if (!CheckPermissionsAndNotifyUserIfNot(RepositoryPermissions.RenameRepositoryInFS))
				return;

			parent.IsExpanded = true;
			var placeholder = new NewRepositoryPlaceholderTreeNodeViewModel(this, parent, mWrappedObjectTreeAdapter);
			parent.EnterAddNewChildRepositryMode(placeholder);
		}

		/// <summary>
		/// Creates the folder the placeholder names; the placeholder goes when the folder is
		/// created, or when creating it failed.
		/// </summary>
		internal async void ConfirmAddNewRepository(NewRepositoryPlaceholderTreeNodeViewModel placeholder)
		{
			var parent = placeholder.TypedParent;
			try
			{
				if (FileSystemPathValidator.HasInvalidCharsInName(placeholder.Name))
				{
					MessageDialog.ShowErrorAsync("New folder name contains invalid characters");
					parent.AddingNewRepositoryFailed(placeholder);
					placeholder.Dispose();
					return;
				}

				mPendingNewRepositoryPath = placeholder.NewRepositoryPath;
				await RepositoriesManager.AddNewRepositoryInFSAsync(placeholder.NewRepositoryPath);
				parent.EndAddNewRepository(placeholder);
			}
			catch (Exception ex)
			{
				mPendingNewRepositoryPath = null;
				Task.Run(() => Log.Error(ex, "Error while adding new folder"));
				parent.AddingNewRepositoryFailed(placeholder);
				MessageDialog.ShowErrorAsync(ex, "Could not create folder\nSomething went very wrong...");
			}
			placeholder.Dispose();
		}

		#endregion

		#region Search

		private bool IsInSearchMode
		{
			get { return CurrentStateService.RepositoriesMode == SupplyMode.Search; }
		}

		internal void StopSearching()
		{
			CancelSearch();
		}

		private void CancelSearch()
		{
			if (mSearchTokenSource != null)
			{
				mSearchTokenSource.Cancel();
				mSearchTokenSource = null;
			}
			IsSearching = false;
		}

		/// <summary>
		/// Results come in batches: the first with the returned value, later ones through the
		/// subscription; every batch is added as flat rows carrying its relevance.
		/// </summary>
		private async void SearchRepositories()
		{
			CancelSearch();
			mSearchTokenSource = new CancellationTokenSource();
			CancellationToken token = mSearchTokenSource.Token;
			IsSearching = true;
			try
			{
				var subscription = new Subscription<SupplyResults<IRepository>>(
					results => Dispatcher.BeginInvoke(() =>
					{
						if (!token.IsCancellationRequested)
							AddSearchResults(results);
					}),
					token);

				SupplyResults<IRepository> first = await RepositoriesManager.SearchRepositoriesAsync(CurrentStateService.RepositoriesSearchString, subscription);
				if (!token.IsCancellationRequested)
					AddSearchResults(first);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while searching repositories"));
			}
			finally
			{
				if (!token.IsCancellationRequested)
					IsSearching = false;
			}
		}

		private void AddSearchResults(SupplyResults<IRepository> results)
		{
			if (results == null)
				return;

			foreach (var result in results.Results)
			{
				if (mFirstLevel.Any(n => n.WrappedObject.DirectoryPath.Equals(result.Result.DirectoryPath)))
					continue;

				RepositoriesTreeNodeViewModelBase node;
				if (result.Result.IsUserRoot)
					node = new RepositoriesTreeRootNodeForListModeViewModel(this, result.Result, mWrappedObjectTreeAdapter, result.Weight);
				else
					node = new RepositoriesTreeNodeForListModeViewModel(this, result.Result, mWrappedObjectTreeAdapter, result.Weight);
				AddFirstLevelNode(node);
			}
		}

		#endregion

		#region Collection

		protected override void InitializeCollection()
		{
			Comparer.IsInSearchMode = IsInSearchMode;
			if (IsInSearchMode)
			{
				mIsCollectionInitialized = true;
				SearchRepositories();
				return;
			}

			foreach (IRepository root in mRootRepositoriesContainer.ToArray())
				AddRootNode(root);
			mIsCollectionInitialized = true;
		}

		private void ResetCollection()
		{
			CancelSearch();
			mNodeIsSelectedChangedGuard.ActivateFor(() =>
			{
				CleanCollection();
				mMarkedNodes.Clear();
				InitializeCollection();
			});
		}

		private void AddRootNode(IRepository root)
		{
			if (mFirstLevel.Any(n => n.WrappedObject.Equals(root)))
				return;

			AddFirstLevelNode(new RepositoriesTreeRootNodeViewModel(this, root, mWrappedObjectTreeAdapter));
		}

		/// <summary>
		/// Outside search mode a folder that was expanded before its node was rebuilt (search mode
		/// left, root re-added) comes back expanded.
		/// </summary>
		protected override void ConnectNode(TreeNodeBaseViewModel<IRepository> nodevm)
		{
			base.ConnectNode(nodevm);
			if (!IsInSearchMode && !nodevm.IsExpanded && mTreeState.IsExpanded(nodevm.WrappedObject))
				nodevm.IsExpanded = true;
		}

		/// <summary>
		/// The node whose repository is the current one comes in selected.
		/// </summary>
		private void AddFirstLevelNode(RepositoriesTreeNodeViewModelBase node)
		{
			mFirstLevel.Add(node);
			ConnectNode(node);
			if (node.WrappedObject.Equals(CurrentStateService.SelectedRepository))
				mNodeIsSelectedChangedGuard.ActivateFor(() => node.IsSelected = true);
		}

		private void RemoveRootNode(IRepository root)
		{
			var node = mFirstLevel.FirstOrDefault(n => n.WrappedObject.Equals(root));
			if (node == null)
				return;

			if (node.IsSelected)
				CurrentStateService.SelectedRepository = null;
			RemoveMeFromFirstLevel(node);
		}

		protected override void DisconnectNode(TreeNodeBaseViewModel<IRepository> nodevm)
		{
			base.DisconnectNode(nodevm);
			var node = nodevm as RepositoriesTreeNodeViewModelBase;
			if (node != null)
				mMarkedNodes.Remove(node);
		}

		private bool FilterRootNode(object item)
		{
			var node = (RepositoriesTreeNodeViewModelBase)item;
			return ShowHiddenFolders || !node.WrappedObject.IsHidden;
		}

		private IEnumerable<RepositoriesTreeNodeViewModelBase> GetTypedFirstLevel()
		{
			return mFirstLevel.Cast<RepositoriesTreeNodeViewModelBase>();
		}

		private RepositoriesTreeNodeViewModelBase GetSelectedNode()
		{
			return mTreeAdapter.DescendantsAndSelf(mFirstLevel).OfType<RepositoriesTreeNodeViewModelBase>().FirstOrDefault(n => n.IsSelected);
		}

		#endregion

		#region Selection

		/// <summary>
		/// A node selected in the view makes its repository the current one; the state service
		/// then reports the change back and the other nodes are deselected. A deselected node
		/// leaves the current repository alone (the view deselects the old node around selecting
		/// the new one).
		/// </summary>
		protected override void OnNodeIsSelectedChanged(TreeNodeBaseViewModel<IRepository> nodevm, bool newValue)
		{
			mNodeIsSelectedChangedGuard.Guard(() =>
			{
				var node = (RepositoriesTreeNodeViewModelBase)nodevm;
				if (newValue)
				{
					CurrentStateService.SelectedRepository = node.WrappedObject;
					node.RefreshAfterSelection();
				}
			});
		}

		/// <summary>
		/// Selects the node of the new current repository among the loaded nodes and deselects the
		/// others, without sending the change back to the state service.
		/// </summary>
		private void SyncSelectionWithCurrentState(IRepository selected)
		{
			mNodeIsSelectedChangedGuard.ActivateFor(() =>
			{
				foreach (var node in mTreeAdapter.DescendantsAndSelf(mFirstLevel).ToArray())
				{
					bool isSelected = selected != null && node.WrappedObject.Equals(selected);
					if (node.IsSelected != isSelected)
						node.IsSelected = isSelected;
					if (isSelected)
						node.EnsureVisible();
				}
			});
		}

		#endregion

		#region Event handlers

		private void OnRootRepositoriesLoadedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
		{
			Dispatcher.BeginInvoke(() =>
			{
				if (!mIsCollectionInitialized)
					InitializeCollection();
				RestoreLastActiveRepository();
			});
		}

		/// <summary>
		/// Selects the folder OnApplicationIsShuttingDownMessageHandler saved for this workspace the
		/// way the breadcrumb does, expanding the tree down to it. Nothing happens in search mode,
		/// when no folder was saved, or when the folder is no longer in the tree.
		/// </summary>
		private async void RestoreLastActiveRepository()
		{
			try
			{
				string path = SettingsManager.ActiveWorkspace.SettingsProvider.TryGetStringValue(SettingsKeys.LastActiveRepository);
				if (!IsInSearchMode && !path.IsNullOrEmpty())
					await ExpandRepositoryAsync(path.ToDirectoryPath(), ExpandRepositoryOptions.Default);
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while restoring the last selected folder"));
			}
		}

		/// <summary>
		/// Saves the path of the current folder, empty when a tag, collection or nothing is
		/// selected instead, for RestoreLastActiveRepository to read back.
		/// </summary>
		private void OnApplicationIsShuttingDownMessageHandler()
		{
			try
			{
				if (SettingsManager.ActiveWorkspace != null)
					SettingsManager.ActiveWorkspace.SettingsProvider.SetStringValue(SettingsKeys.LastActiveRepository, CurrentStateService.SelectedRepository?.DirectoryPath.FullPath ?? string.Empty);
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while saving settings"));
			}
		}

		private void OnRootRepositoriesAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
		{
			Dispatcher.BeginInvoke(() =>
			{
				if (IsInSearchMode)
					return;
				foreach (var root in e.Value)
					AddRootNode(root);
			});
		}

		private void OnRootRepositoriesRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
		{
			Dispatcher.BeginInvoke(() =>
			{
				foreach (var root in e.Value)
					RemoveRootNode(root);
			});
		}

		private void OnCurrentStateServiceSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
		{
			Dispatcher.BeginInvoke(() => SyncSelectionWithCurrentState(e.NewValue));
		}

		private void OnCurrentStateServiceRepositoriesSearchModeEnteredEventHandler(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(ResetCollection);
		}

		private void OnCurrentStateServiceRepositoriesSearchModeExitedEventHandler(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(ResetCollection);
		}

		private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
		{
			// The nodes refresh their own children for both settings.
			if (e.Value == SettingsKeys.GlobalFolderNamesIgnoreList)
				mExludeFoldersFilter = null;
			if (e.Value == SettingsKeys.ShowHiddenFolders)
				Dispatcher.BeginInvoke(() => mFirstLevelCollectionView.Refresh());
		}

		#endregion
	}
}
