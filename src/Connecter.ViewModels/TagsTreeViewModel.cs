/*
 * Maintains a shared tag tree view model whose first level holds either the root tags from the
 * root tags container or the tree built from a tag search. It keeps three views of the selection
 * in step: each node's IsSelected flag, the local mSelectedNodes list and the shared TagsSelection
 * in the state service. Three EventCascadeGuard instances stop those updates from feeding back
 * into one another. Events from the root tags container, the state service, the message bus and
 * the message mediator drive the tree, and many of them are marshalled through the dispatcher
 * service. Startup needs two steps in order: the application-initialized message takes a state
 * snapshot and starts the loading indicator, then the workspace-data-finished event loads the root
 * tags and restores the saved selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Linq;
using sybelio.Presentation.WPF.Commands;
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels.Tags;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Exported once as a shared part, so every importer of ITagsTreeView receives this same
	/// instance and its selection state.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ITagsTreeView))]
	[ExportViewModel("TagsTreeViewModel")]
	public class TagsTreeViewModel : TreeBaseViewModel<ITag>, ITagsTreeViewModel, ITagsTreeView, ISupportSelectionInRange
	{
		/// <summary>
		/// Seconds a tag/untag operation may run before its node shows a loading state; an
		/// operation that finishes sooner never shows it.
		/// </summary>
		private const double OpertaionsLoadingDelayInSeconds = 0.5;
		/// <summary>
		/// Passed to DelayedLoadingIndicatorHelper, which reports back through a callback that sets
		/// IsLoading.
		/// </summary>
		private const double LoadingIndicatorDelayInSeconds = 1;
		/// <summary>
		/// Handed to every node view model and placeholder created here, so that all nodes share
		/// one adapter.
		/// </summary>
		private readonly ITreeAdapter<ITag> mWrappedObjectTreeAdapter;
		private readonly DelayedLoadingIndicatorHelper mLoadingIndicatorHelper;
		private readonly TreeViewKeyboardInputSearchHelper<ITag> mKeyboardInputSearchHelper;
		/// <summary>
		/// Active while this class pushes a change into TagsSelection; the TagsSelection changed
		/// handler returns early while it is active, so the change does not come back into the
		/// tree.
		/// </summary>
		private readonly EventCascadeGuard mCurrentTagsChangedGuard;
		/// <summary>
		/// Active while this class sets node IsSelected flags itself; OnNodeIsSelectedChanged
		/// returns early while it is active, so those flags are not treated as user selections.
		/// </summary>
		private readonly EventCascadeGuard mNodeIsSelectedChangedGuard;
		/// <summary>
		/// ResetCollection activates this guard around a full rebuild, and DisconnectNode routes
		/// its TagsSelection removal through it.
		/// </summary>
		private readonly EventCascadeGuard mDeselectNodeOnDisconnectGuard;
		/// <summary>
		/// The local list of selected node view models, kept in order of selection. F2 rename, the
		/// Delete key, type-ahead search and saving at shutdown all read it.
		/// </summary>
		private readonly List<TreeNodeBaseViewModel<ITag>> mSelectedNodes;
		/// <summary>
		/// Placeholders whose tag has not yet been confirmed. When a tag arrives, they are matched
		/// to it by name, and the first placeholder with that name wins.
		/// </summary>
		private readonly List<NewTagPlaceholderTreeNodeViewModel> mNewTagPlaceholderViewModels;
		/// <summary>
		/// Snapshot of the tags state. ResetCollection compares it with the current state to decide
		/// between a full rebuild and a selection resync.
		/// </summary>
		private ITagsState mLastTagsState;
		/// <summary>
		/// Token source for the current search. It is replaced on each search and cancelled by
		/// CancelSupply.
		/// </summary>
		private CancellationTokenSource mSupplyTokenSource;
		private readonly AtomicSelection mAtomicSelectionHelper;
		private bool mIsLoading;

		#region Navigation Properties

		internal ITagsManager TagsManager { get; private set; }
		internal IItemsManager ItemsManager { get; private set; }
		internal IItemTypeSystem ItemsTypeSystem { get; private set; }
		internal IRootTagsContainer RootTagsContainer { get; private set; }
		internal IDispatcherService Dispatcher { get; private set; }
		internal IMessageDialog MessageDialog { get; private set; }
		internal IMessageMediator MessageMediator { get; private set; }
		internal ITagsSelection TagsSelection { get; private set; }
		internal ICurrentStateService StateService { get; private set; }
		internal ISettingsManager SettingsManager { get; private set; }
		internal IIconsProvider TagIconsProvider { get; private set; }
		internal IPermissionsManager PermissionsManager { get; private set; }
		internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }
		internal IItemsTaggingApplicationService ItemsTaggingService { get; private set; }
		internal ITagsApplicationService TagsApplicationService { get; private set; }

		#endregion

		internal TagsTreeNodeComparer Comparer { get; private set; }
		/// <summary>
		/// While true, OnKeyPressed ignores every key, so editing a node's text cannot trigger
		/// rename, delete or type-ahead.
		/// </summary>
		internal bool HasTreeNodesInEditMode { get; set; }

		#region ITagsTreeView Implementation

		/// <summary>
		/// ToArray returns a snapshot, so later changes to the tree do not alter an array that a
		/// caller is holding.
		/// </summary>
		IEnumerable<ITagTreeNodeView> ITagsTreeView.RootTags
		{
			get { return GetTypedFirstLevelChildren().ToArray(); }
		}

		IEnumerable<ITagTreeNodeView> ITagsTreeView.SelectedTags
		{
			// Casts every selected node to ITagTreeNodeView and copies the result into a new
			// array.
			get { return mSelectedNodes.Cast<ITagTreeNodeView>().ToArray(); }
		}

		#endregion

		#region ISupportSelectionInRange Implementation

		IEnumerable<object> ISupportSelectionInRange.SelectedItems
		{
			// Returns the live list itself rather than a copy.
			get { return mSelectedNodes; }
		}

		#endregion

		public AtomicSelection AtomicSelectionHelper
		{
			get { return mAtomicSelectionHelper; }
		}

		private object mDropTarget;

		/// <summary>
		/// Set by the view during a drag. CompleteDropAction and CanCompleteDrop read it as the
		/// target node.
		/// </summary>
		public object DropTarget
		{
			get { return mDropTarget; }
			set { mDropTarget = value; }
		}

		/// <summary>
		/// Raises PropertyChanged only when the value actually changes. The loading indicator
		/// helper sets it from its callback.
		/// </summary>
		public bool IsLoading
		{
			get { return mIsLoading; }
			private set
			{
				if(mIsLoading != value)
				{
					mIsLoading = value;
					OnPropertyChanged("IsLoading");
				}
			}
		}

		private InsertionPosition mTargetInsertPosition;

		/// <summary>
		/// Set together with DropTarget. It is passed into the drop action to choose where dropped
		/// tags are inserted.
		/// </summary>
		public InsertionPosition TargetInsertPosition
		{
			get { return mTargetInsertPosition; }
			set { mTargetInsertPosition = value; }
		}

		#region CompleteDropCommand

		public ICommand CompleteDropCommand
		{
			get { return mCompleteDropCommand; }
		}

		private void CompleteDropAction(DataObject data)
		{
			// A DropTarget that is not a TagTreeNodeViewModel becomes null in the parameters.
			CompleteDropInTagsTreeViewActionParams param = new CompleteDropInTagsTreeViewActionParams(data,
																						   DropTarget as TagTreeNodeViewModel,
																						   TargetInsertPosition);

			CompleteDropInTagsTreeViewAction action = new CompleteDropInTagsTreeViewAction(this, param);
			action.Execute();
		}

		/// <summary>
		/// A repository payload is always accepted. Otherwise the target must be a tag node, and no
		/// dropped tag may be the target or an ancestor of it. For example, dropping tag A onto A/B
		/// is refused because A/B descends from A.
		/// </summary>
		private bool CanCompleteDrop(DataObject data)
		{
			if(DataObjectService.ContainsRepository(data))
				return true;

			TagTreeNodeViewModel dropTargetTagVM = DropTarget as TagTreeNodeViewModel;
			if(dropTargetTagVM == null)
				return false;

			IEnumerable<ITag> tagsToAdd = DataObjectService.GetTagsFromDataObject(data);

			return tagsToAdd != null && !tagsToAdd.Any(t => dropTargetTagVM.Tag.Equals(t) || dropTargetTagVM.Tag.IsDescendantOf(t));
		}

		DelegateCommand<DataObject> mCompleteDropCommand;

		#endregion

		#region SelectedTagsChanged

		public event EventHandler SelectedTagsChanged;

		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe between the null check and the
		/// call cannot cause a null call.
		/// </summary>
		private void RaiseSelectedTagsChanged()
		{
			EventHandler handler = SelectedTagsChanged;

			if(handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Every import allows a default, yet the state service, root tags container, message
		/// mediator and keyboard service are dereferenced here without a null check, so none of
		/// them may be missing.
		/// </summary>
		[ImportingConstructor]
		public TagsTreeViewModel([Import(AllowDefault = true)] IItemTypeSystem itemsTypeSystem,
						  [Import(AllowDefault = true)] IItemsManager itemsManager,
						  [Import(AllowDefault = true)] IKeyboardService keyboardService,
						  [Import(AllowDefault = true)] IRootTagsContainer tagsContainer,
						  [Import(AllowDefault = true)] ITagsManager tagsManager,
			              [Import(AllowDefault = true)] ISettingsManager settingsManager,
						  [Import(AllowDefault = true)] ICurrentStateService currentStateService,
						  [Import(AllowDefault = true)] IDispatcherService dispatcher,
						  [Import(AllowDefault = true)] IMessageDialog messageDialog,
						  [Import(AllowDefault = true)] IMessageMediator messageMediator,
						  [Import(AllowDefault = true)] ITreeAdapter<ITag> wrappedObjectTreeAdapter,
						  [Import(AllowDefault = true)] IPermissionsManager permissionsManager,
						  [Import(AllowDefault = true)] IDragDropDataObjectManager dragDropDataObjectManager,
				          [Import(AllowDefault = true)] IItemsTaggingApplicationService itemsTaggingService,
						  [Import(AllowDefault = true)] IIconsProvider tagIconsProvider, 
						  [Import(AllowDefault = true)] ITagsApplicationService tagsApplicationService)
		{
			ItemsTypeSystem = itemsTypeSystem;
			ItemsManager = itemsManager;
			MessageDialog = messageDialog;
			MessageMediator = messageMediator;
			RootTagsContainer = tagsContainer;
			TagsManager = tagsManager;
			ItemsTaggingService = itemsTaggingService;
			SettingsManager = settingsManager;
			StateService = currentStateService;
			Dispatcher = dispatcher;
			mWrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
			DragDropDataObjectManager = dragDropDataObjectManager;
			PermissionsManager = permissionsManager;
			TagIconsProvider = tagIconsProvider;
			TagsApplicationService = tagsApplicationService;

			// Cached once; TagsSelection and StateService.TagsSelection are used interchangeably
			// below.
			TagsSelection = StateService.TagsSelection;

			mNewTagPlaceholderViewModels = new List<NewTagPlaceholderTreeNodeViewModel>();

			// Assigned through the type name, so every TagTreeNodeViewModel shares this dispatcher
			// service.
			TagTreeNodeViewModel.DispatcherService = dispatcher;

			RootTagsContainer.RootTagsAdded += OnTagsContainerTagsAddedEventHandler;
			RootTagsContainer.RootTagsRemoved += OnTagsContainerTagsRemovedEventHandler;

			// The initialized handler unregisters itself after its first run; the shutdown handler
			// stays registered.
			messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
			messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

			Comparer = new TagsTreeNodeComparer(currentStateService);
			// mFirstLevelCollectionView sorts first-level nodes through this comparer, which is
			// built from the current state service and is read again on each view refresh.
			mFirstLevelCollectionView.CustomSort = Comparer;

			mSelectedNodes = new List<TreeNodeBaseViewModel<ITag>>();

			mNodeIsSelectedChangedGuard = new EventCascadeGuard();
			mDeselectNodeOnDisconnectGuard = new EventCascadeGuard();
			mCurrentTagsChangedGuard = new EventCascadeGuard();

			// Global Ctrl+A selects all root tags only when the mouse is over the tags panel and
			// the tree is not in search mode. The Ctrl+A branch in OnKeyPressed skips the
			// search-mode check.
			keyboardService.RegisterHandler(Key.A, ModifierKeys.Control, () =>
			                                                                 {
																				if(UIState.Instance.IsMouseOverTagsPanel && StateService.TagsMode != SupplyMode.Search)
				                                                                    SelectAllRootTags();
			                                                                 });

			// The callback writes IsLoading, which raises PropertyChanged for bindings.
			mLoadingIndicatorHelper = new DelayedLoadingIndicatorHelper(LoadingIndicatorDelayInSeconds, isLoading => IsLoading = isLoading);
			mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction, CanCompleteDrop);

			mAtomicSelectionHelper = new AtomicSelection();
		    mAtomicSelectionHelper.Ended += OnAtomicSelectionEndedEventHandler;

			// Matches by tag name among the first-level nodes in their sorted view order. The
			// search uses the selected node as its anchor only when exactly one node is selected,
			// and otherwise gets null.
			mKeyboardInputSearchHelper = new TreeViewKeyboardInputSearchHelper<ITag>(
				vm => vm.WrappedObject.Name,
				() => mFirstLevelCollectionView.Cast<TreeNodeBaseViewModel<ITag>>(),
				() => mSelectedNodes.Count == 1 ? mSelectedNodes.First() : null
				);

			StateService.TagsSelection.SelectedTagsChanged += OnTagsSelectionChangedEventHandler;
			StateService.TagsSearchModeEntered += OnStateServiceTagsSearchModeEnteredEventHandler;
			StateService.TagsSearchModeExited += OnStateServiceTagsSearchModeExitedEventHandler;
			StateService.TagsSortModeChanged += OnStateServiceTagsSortModeChangedEventHandler;

			MessageBus.RegisterEventHandler<TagNameChanged>(OnTagNameChangedDomainEventHandler);
			MessageBus.RegisterEventHandler<TagParentChanged>(OnTagParentChangedDomainEventHandler);
			MessageBus.RegisterEventHandler<ChildTagPositionChanged>(OnChildTagPositionChangedDomainEventHandler);
			MessageBus.RegisterEventHandler<NewIconsLoaded>(OnNewIconsLoadedDomainEventHandler);
			MessageBus.RegisterEventHandler<IconsUnloaded>(OnNewIconsUnloadedDomainEventHandler);
			MessageBus.RegisterEventHandler<LoadWorkspaceDataFinished>(OnLoadWorkspaceDataFinishedDomainEventHandler, EventRegistrationOptions.None);
		}

		#endregion

		public void AddNewRootTag()
		{
			BeginAddNewTag(null);
		}

		public void SelectAllRootTags()
		{
			// Does nothing when every root is already selected. Otherwise it replaces the whole
			// selection through TagsSelection, and the change returns to the nodes through
			// OnTagsSelectionChangedEventHandler.
			if(mFirstLevel.Count > 0)
			{
				if(mFirstLevel.Any(vm => !vm.IsSelected))
					TagsSelection.SetSelectedTags(mFirstLevel.Select(vm => vm.WrappedObject));
			}
		}

		public void DeselectAllTags()
		{
			StateService.TagsSelection.ClearSelectedTags();
		}

		/// <summary>
		/// A single tag is passed to that node's own DeleteTag. For several tags, the method checks
		/// permission, asks for confirmation, drops tags whose ancestor is also being deleted, then
		/// deletes the rest concurrently. A failure is reported once for the whole batch.
		/// </summary>
		public async void DeleteTags(IEnumerable<ITagTreeNodeView> tags)
		{
			// Count() enumerates the sequence, and it is enumerated again further down, so callers
			// pass an array.
			if(tags.Count() == 1)
			{
				tags.First().DeleteTag();
				return;
			}

			HashSet<TagTreeNodeViewModel> tagsToDelete;

			if(!PermissionsManager.HasPermissionsFor(TagPermissions.DeleteTag))
			{
				MessageDialog.ShowError("You don't have permissions to perform this action", "OK");
				return;
			}

			string message = null;
			// The confirmation text changes when any chosen tag has items anywhere in its
			// hierarchy.
			bool filesAssociated = tags.Any(t => t.Tag.ItemsCountInHierarchy > 0);

			if(filesAssociated)
				message = "There are files associated with some of the tags\n\nDelete anyway?";
			else
				message = "Delete tags?";

			MessageDialogResult result = MessageDialog.ShowQuestion(message, "Yes", "No", false, "Cancel");

			// Any answer other than Yes, including Cancel, ends the method with nothing deleted.
			if(result != MessageDialogResult.Yes)
				return;

			List<Task<Exception>> deleteTasks = new List<Task<Exception>>();

			tagsToDelete = tags.Cast<TagTreeNodeViewModel>().ToHashSet();

			// Deleting a parent covers its subtree. For example, with A and A/B chosen, A/B has A
			// among its ancestors, so only A is deleted.
			foreach(TagTreeNodeViewModel tag in tags)
			{
				if(tag.Ancestors().Any(t => tagsToDelete.Contains(t)))
					tagsToDelete.Remove(tag);
			}

			foreach(TagTreeNodeViewModel tag in tagsToDelete)
				deleteTasks.Add(tag.DeleteTagAsync());

			await Task.WhenAll(deleteTasks);

			// Each task returns null on success and the exception on failure, so a single non-null
			// result triggers the error dialog.
			if(deleteTasks.Any(t => t.Result != null))
				MessageDialog.ShowErrorAsync("Deleting some tags failed");
		}

		public void OnKeyPressed(KeyEventArgs e)
		{
			if(HasTreeNodesInEditMode)
				return;
			
			if(e.Key == Key.F2)
			{
				if(mSelectedNodes.Count == 1)
				{
					// The cast assumes the only selected node is a TagTreeNodeViewModel.
					TagTreeNodeViewModel selectedTagVM = (TagTreeNodeViewModel)mSelectedNodes.First();
					selectedTagVM.EnterRenameMode();
				}
			}
			else if(e.Key == Key.Delete)
			{
				// The ToArray copy is passed, so deletions that shrink mSelectedNodes cannot
				// disturb the sequence being deleted.
				DeleteTags(mSelectedNodes.OfType<ITagTreeNodeView>().ToArray());
			}
			else if(e.Key == Key.A && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				if(UIState.Instance.IsMouseOverTagsPanel)
					SelectAllRootTags();
			}
			else
			{
				// Any other key feeds the type-ahead search, and a match becomes the sole
				// selection through TagsSelection.
				var foundTreeTreeNodeVM = mKeyboardInputSearchHelper.Search(e);

				if(foundTreeTreeNodeVM != null)
					TagsSelection.SetSelectedTag(foundTreeTreeNodeVM.WrappedObject);
			}
		}

		bool ISupportSelectionInRange.SelectInRange(object from, object to)
		{
			// When from is not a node, the first root tag is used. When from and to are the same
			// node, it becomes the single selection and the method returns false.
			TreeNodeBaseViewModel<ITag> fromVM = from as TreeNodeBaseViewModel<ITag>;
			TreeNodeBaseViewModel<ITag> toVM = to as TreeNodeBaseViewModel<ITag>;

			if(fromVM == null)
				fromVM = GetTypedFirstLevelChildren().FirstOrDefault();

			if(object.ReferenceEquals(fromVM, toVM))
			{
				TagsSelection.SetSelectedTag(fromVM.WrappedObject);
				return false;
			}

			// Only siblings can form a range. The walk goes from fromVM toward toVM in the
			// direction reported by GetNeightbourPosition and collects each node on the way. For
			// example, with siblings A, B, C, D and a range from B to D, the walk collects B and
			// C, then D is appended.
			if(fromVM.IsFromSameLevelAs(toVM))
			{
				List<ITag> tagsInSelection = new List<ITag>();
				NeighbourPosition startingPosition = fromVM.GetNeightbourPosition(toVM);
				TreeNodeBaseViewModel<ITag> currentVM = fromVM;

				// The walk also stops when it runs out of neighbours before reaching toVM, and
				// toVM is still appended afterwards.
				while(currentVM != null && !object.ReferenceEquals(currentVM, toVM))
				{
					tagsInSelection.Add(currentVM.WrappedObject);
					currentVM = currentVM.GetAdjacentNeighbour(startingPosition);
				}

				tagsInSelection.Add(toVM.WrappedObject);

				TagsSelection.SetSelectedTags(tagsInSelection);
				return true;
			}

			// Nodes on different levels select nothing, and the method reports false.
			return false;
		}

		void ITagsTreeView.SetSelectedTags(IEnumerable<ITagTreeNodeView> tags)
		{
			StateService.TagsSelection.SetSelectedTags(tags.Select(t => t.Tag));
		}
 
		internal TagTreeNodeViewModel FindNodeByTagObject(ITag tag)
		{
			return FindNodeByWrappedObject(tag) as TagTreeNodeViewModel;
		}

		internal void BeginAddNewTag(TagTreeNodeViewModel parentVM)
		{
			// Without the AddTag permission, an error is shown and no placeholder is created.
			if(!PermissionsManager.HasPermissionsFor(TagPermissions.AddTag))
			{
				MessageDialog.ShowError("You don't have permissions to perform this action", "OK");
				return;
			}

			// A root placeholder goes straight into mFirstLevel. A child placeholder is handed to
			// its parent's add-new-child mode. Both are tracked in mNewTagPlaceholderViewModels
			// until they are resolved.
			NewTagPlaceholderTreeNodeViewModel newTagVM = new NewTagPlaceholderTreeNodeViewModel(this, parentVM, mWrappedObjectTreeAdapter);
			mNewTagPlaceholderViewModels.Add(newTagVM);

			if(parentVM == null)
				mFirstLevel.Add(newTagVM);
			else
				parentVM.EnterAddNewChildMode(newTagVM);
		}

		/// <summary>
		/// Asks the tags application service to create the tag named in the placeholder under its
		/// parent.
		/// </summary>
		internal async void ConfirmAddNewTag(NewTagPlaceholderTreeNodeViewModel newTagPlacefolderVM)
		{
			AddTagResult result;

			try
			{
				ITag parentTag = newTagPlacefolderVM.Parent == null ? null : newTagPlacefolderVM.Parent.WrappedObject;
				result = await TagsApplicationService.AddTagAsync(newTagPlacefolderVM.Name, parentTag);

				// A child placeholder is always ended and disposed after the call, whether or not
				// it was cancelled. A root placeholder stays in mFirstLevel after success, and
				// AddTagViewModel or TagAdded removes it when the new tag arrives under the same
				// name.
				if(newTagPlacefolderVM.Parent != null)
				{
					((TagTreeNodeViewModel)newTagPlacefolderVM.Parent).EndAddNewTag(newTagPlacefolderVM);
					newTagPlacefolderVM.Dispose();
				}

				// On cancel only a root placeholder needs cleanup here, because a child
				// placeholder was already ended above.
				if(result.IsCanceled)
				{
					if(newTagPlacefolderVM.Parent == null)
					{
						mNewTagPlaceholderViewModels.Remove(newTagPlacefolderVM);
						mFirstLevel.Remove(newTagPlacefolderVM);
						newTagPlacefolderVM.Dispose();
					}
				}
			}
			catch(Exception ex)
			{
				if(newTagPlacefolderVM.Parent != null)
				{
					MessageDialog.ShowErrorAsync(ex, "Could not add new subtag.\nSomething went very wrong ...");
					((TagTreeNodeViewModel)newTagPlacefolderVM.Parent).AddingNewTagFailed(newTagPlacefolderVM);
				}
				else
				{
					MessageDialog.ShowErrorAsync(ex, "Could not add new tag.\nSomething went very wrong ...");
					mFirstLevel.Remove(newTagPlacefolderVM);
				}

				mNewTagPlaceholderViewModels.Remove(newTagPlacefolderVM);
				newTagPlacefolderVM.Dispose();
			}
		}

		/// <summary>
		/// Matches a pending placeholder by exact, case-sensitive name, hands it to the parent and
		/// untracks it. This path does not dispose the placeholder.
		/// </summary>
		internal void TagAdded(TagTreeNodeViewModel parent, ITag childTag)
		{
			if(mNewTagPlaceholderViewModels.Count > 0)
			{
				var newTagVm = mNewTagPlaceholderViewModels.FirstOrDefault(i => string.Equals(i.Name, childTag.Name));

				if(newTagVm != null)
				{
					parent.EndAddNewTag(newTagVm);
					mNewTagPlaceholderViewModels.Remove(newTagVm);
					mFirstLevel.Remove(newTagVm);
				}
			}
		}

		#region Search

		/// <summary>
		/// Each search gets a new token source. Results are applied only if the token was not
		/// cancelled meanwhile, so a search already replaced through CancelSupply never fills the
		/// tree.
		/// </summary>
		private async void SearchInTags()
		{
			mSupplyTokenSource = new CancellationTokenSource();
			CancellationToken cancellationToken = mSupplyTokenSource.Token;

			try
			{
				string searchString = StateService.TagsSearchString;
				IEnumerable<SupplyResult<ITag>> tagResults =
					await RootTagsContainer.SearchTagsAsync(searchString, cancellationToken);

				if(!cancellationToken.IsCancellationRequested)
					SetFirstLevelTagsFromSearchResults(searchString, tagResults);
			}
			catch(OperationCanceledException)
			{
			}
			catch(Exception ex)
			{
				// The error is logged on the thread pool so that logging does not run on the
				// caller's thread.
				Task.Run(() => Log.Error(ex, "Error while supplying tags for search"));
			}
		}

		#endregion

		#region Helpers

		#region Change Collection

		/// <summary>
		/// A change of tags mode or search string rebuilds the whole collection with two guards
		/// active, and InitializeCollection takes a new snapshot. A change of selected tags alone
		/// resyncs node flags and takes a new snapshot here. Anything else leaves the tree as it
		/// is.
		/// </summary>
		private void ResetCollection()
		{
			ITagsState tagsState = StateService.GetTagsState();

			if(mLastTagsState.TagsMode != tagsState.TagsMode || mLastTagsState.TagsSearchString != StateService.TagsSearchString)
			{
				mNodeIsSelectedChangedGuard
					.ActivateFor(() => mDeselectNodeOnDisconnectGuard
										  .ActivateFor(() =>
										  {
											  CleanCollection();
											  InitializeCollection();
										  }));
			}
			else if(!mLastTagsState.SelectedTags.SequenceEqual(tagsState.SelectedTags))
			{
				SyncSelectedTags();

				mLastTagsState = StateService.GetTagsState();
			}
		}

		private void CancelSupply()
		{
			// Cancels the running search and drops the reference, so a second call does nothing.
			if(mSupplyTokenSource != null)
			{
				mSupplyTokenSource.Cancel();
				mSupplyTokenSource = null;
			}
		}

		private async void LoadTagsFromContainerOnInitialDataLoad()
		{
			try
			{
				// In search mode the search results own the tree, so root tags are not loaded and
				// no saved selection is restored.
				if(StateService.TagsMode == SupplyMode.Search)
					return;

				SetFirstLevelTagsFromRootTagsContainer();

				var workspace = SettingsManager.ActiveWorkspace.SettingsProvider;
				// The saved selection is a semicolon-separated list of tag IDs written by
				// OnApplicationIsShuttingDownMessageHandler.
				IReadOnlyList<long> selectedTagIDs = workspace.GetLongValues(SettingsKeys.LastActiveTags, ';');

				if(selectedTagIDs.Any())
				{
					IEnumerable<ITag> supplyTags = await RootTagsContainer.GetTagsByIDsAsync(selectedTagIDs);

					// Saved IDs that no longer resolve give an empty result, and the current
					// selection is then left untouched.
					if(supplyTags.Any())
						TagsSelection.SetSelectedTags(supplyTags);
				}
			}
			catch(Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while initializing root tags"));
			}
		}

		private void SetFirstLevelTagsFromRootTagsContainer()
		{
			SetFirstLevelTags(TagTreeNodeViewModelFactory.CreateRootTags(this, mWrappedObjectTreeAdapter, RootTagsContainer));
		}

		private void SetFirstLevelTagsFromSearchResults(string searchString, IEnumerable<SupplyResult<ITag>> tagResults)
		{
			IEnumerable<TagTreeNodeForSearchViewModel> firstLevel =
				TagTreeNodeViewModelFactory.CreateAsTreeViewForSearch(this, mWrappedObjectTreeAdapter, searchString,
					tagResults);

			SetFirstLevelTags(firstLevel);
		}

		/// <summary>
		/// Adds and connects each node, then marks selected nodes, refreshes the tagged state and
		/// sets mIsCollectionInitialized. Until that flag is set,
		/// OnTagsSelectionChangedEventHandler ignores selection changes.
		/// </summary>
		private void SetFirstLevelTags(IEnumerable<TagTreeNodeViewModel> firstLevel)
		{
			foreach(var firstLevelTagVM in firstLevel)
			{
				mFirstLevel.Add(firstLevelTagVM);
				ConnectNode(firstLevelTagVM);
			}

			SyncViewModelsWithTagsSelection();
			RefreshItemsSelectionTaggedState();

			mIsCollectionInitialized = true;
		}

		/// <summary>
		/// Matches by tag ID across every node in the tree, not only the roots. It adds to
		/// mSelectedNodes without clearing the list, and the guard keeps the flag changes from
		/// reaching TagsSelection.
		/// </summary>
		private void SyncViewModelsWithTagsSelection()
		{
			var selectedTags = TagsSelection.SelectedTags;

			if(selectedTags.Any())
			{
				List<long> selectedTagIDs = selectedTags.Select(t => t.ID).ToList();

				var vms = mTreeAdapter.DescendantsAndSelf(mFirstLevel)
									  .Where(nodevm => selectedTagIDs.Contains(nodevm.WrappedObject.ID))
									  .ToList();

				mNodeIsSelectedChangedGuard.ActivateFor(
					() =>
					{
						foreach(var vm in vms)
						{
							vm.IsSelected = true;
							vm.EnsureVisible();
							mSelectedNodes.Add(vm);
						}
					});
			}
		}

		#endregion

		private void AddTagViewModel(ITag tag)
		{
			// A placeholder named like the arriving tag is removed and disposed first, so the real
			// node replaces it.
			if(mNewTagPlaceholderViewModels.Count > 0)
			{
				var newTagVm = mNewTagPlaceholderViewModels.FirstOrDefault(i => string.Equals(i.Name, tag.Name));

				if(newTagVm != null)
				{
					mNewTagPlaceholderViewModels.Remove(newTagVm);
					mFirstLevel.Remove(newTagVm);
					newTagVm.Dispose();
				}
			}

			TagTreeNodeViewModel vmToEnsureVisible = null;

			// A tag with ancestors is looked up among the existing nodes. A root tag reuses its
			// existing first-level node, or gets a new node that is connected to the tree.
			if(tag.Ancestors().Any())
				vmToEnsureVisible = (TagTreeNodeViewModel)FindNodeByWrappedObject(tag);
			else
			{
				vmToEnsureVisible = mFirstLevel
										  .FirstOrDefault(vm => vm.WrappedObject.Equals(tag)) as TagTreeNodeViewModel;

				if(vmToEnsureVisible == null)
				{
					vmToEnsureVisible = new TagTreeNodeViewModel(this, tag, mWrappedObjectTreeAdapter);
					mFirstLevel.Add(vmToEnsureVisible);
					ConnectNode(vmToEnsureVisible);
				}
			}

			vmToEnsureVisible.EnsureVisible();
		}

		private void RemoveRootTagViewModel(ITag tag)
		{
			TagTreeNodeViewModel vmToRemove = mFirstLevel.FirstOrDefault(c => c.WrappedObject.Equals(tag)) as TagTreeNodeViewModel;

			if(vmToRemove != null)
				RemoveMeFromFirstLevel(vmToRemove);
		}

		/// <summary>
		/// Re-sorts the first level, then the child views of every node, for example after the sort
		/// mode changes.
		/// </summary>
		private void RefreshTreeView()
		{
			RefreshFirstLevelView();

			foreach(TagTreeNodeViewModel node in GetTypedFirstLevelChildren().DescendantsAndSelf())
				node.RefreshChildrenCollectionView();
		}

		internal void RefreshFirstLevelView()
		{
			mFirstLevelCollectionView.Refresh();
		}

		private void ReloadIcons()
		{
			// Runs at ApplicationIdle priority, and returns early when there are no nodes to
			// update.
			Dispatcher.BeginInvoke(() =>
									   {
										   if(mFirstLevel == null || mFirstLevel.Count == 0)
											   return;

										   foreach(TagTreeNodeViewModel node in GetTypedFirstLevelChildren().DescendantsAndSelf())
											   node.SyncDisplayDataWithTag();
									   }, DispatcherPriority.ApplicationIdle);
		}

		private void RefreshShowTagUntagCheckbox()
		{
			foreach(TagTreeNodeViewModel node in GetTypedFirstLevelChildren().DescendantsAndSelf())
				node.RefreshShowTagUntagCheckbox();
		}

		private IEnumerable<TagTreeNodeViewModel> GetTypedFirstLevelChildren()
		{
			return mFirstLevel.Cast<TagTreeNodeViewModel>();
		}

		#endregion

		#region TreeBaseViewModel and TreeViewNodeViewModel overrides

		/// <summary>
		/// Cancels any pending search before building, so results from an earlier search cannot
		/// land in the new tree.
		/// </summary>
		protected override void InitializeCollection()
		{
			CancelSupply();

			mLastTagsState = StateService.GetTagsState();

			if(StateService.TagsMode == SupplyMode.Normal)
				SetFirstLevelTagsFromRootTagsContainer();
			else if(StateService.TagsMode == SupplyMode.Search)
				SearchInTags();
		}

		/// <summary>
		/// A selected node being disconnected is cleared locally, and its tag is removed from
		/// TagsSelection through the guard that a rebuild holds active.
		/// </summary>
		protected override void DisconnectNode(TreeNodeBaseViewModel<ITag> nodevm)
		{
			base.DisconnectNode(nodevm);

			if(nodevm.IsSelected)
			{
				nodevm.IsSelected = false;
				mSelectedNodes.Remove(nodevm);

				mDeselectNodeOnDisconnectGuard.Guard(() => TagsSelection.RemoveTagFromSelection(nodevm.WrappedObject));
			}
		}

		/// <summary>
		/// Runs before the base call, while the IsSelected flags still show the selection. The node
		/// itself, or else its selected descendants, leave mSelectedNodes while
		/// mCurrentTagsChangedGuard is active.
		/// </summary>
		protected override void DisconnectNodeAndChildren(TreeNodeBaseViewModel<ITag> nodevm)
		{
			TagTreeNodeViewModel tagNode = (TagTreeNodeViewModel)nodevm;

			if(tagNode.IsSelected)
				mCurrentTagsChangedGuard.ActivateFor(() => mSelectedNodes.Remove(tagNode));
			else
			{
				TagTreeNodeViewModel[] disconnectedNodes = tagNode.Descendants().
					Where(node => node.IsSelected).
					ToArray();

				if(disconnectedNodes.Length > 0)
					mCurrentTagsChangedGuard.ActivateFor(() =>
															 {
																 if(disconnectedNodes.Length == 1)
																	 mSelectedNodes.Remove(disconnectedNodes[0]);
																 else
																	 mSelectedNodes.RemoveRange(disconnectedNodes);
															 });
			}

			base.DisconnectNodeAndChildren(nodevm);
		}

		#endregion

		#region UIState Event Handlers

		/// <summary>
		/// Subscribes to item selection changes only when the tree is pinned. Unsubscribing first
		/// keeps the handler from being added twice. After its first run the handler unregisters
		/// itself.
		/// </summary>
		private void OnApplicationFullyInitializedMessageHandler()
		{
			if(StateService.TagsTreeViewMode == TagsTreeViewMode.Pinned)
			{
				StateService.ItemsSelection.ItemsSelectionChanged -= OnItemsSelectionChangedEventHandler;
				StateService.ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;
			}

			StateService.TagsTreeViewModeChanged += OnStateServiceTagsTreeViewModeChangedEventHandler;
			mLastTagsState = StateService.GetTagsState();

			mLoadingIndicatorHelper.Start();

			MessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
		}

		private void OnApplicationIsShuttingDownMessageHandler()
		{
			try
			{
				if(SettingsManager.ActiveWorkspace != null)
				{
					var workspace = SettingsManager.ActiveWorkspace.SettingsProvider;
					// Reads the tag IDs from mSelectedNodes, so the saved order follows the order
					// of selection.
					IEnumerable<long> selectedTagIDs = mSelectedNodes.Cast<TagTreeNodeViewModel>().Select(n => n.WrappedObject.ID);

					workspace.SetLongValues(SettingsKeys.LastActiveTags, selectedTagIDs, ';');
				}
			}
			catch(Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while saving settings"));
			}
		}

		#endregion

		#region StateService Event Handlers

		private void OnStateServiceTagsSortModeChangedEventHandler(object sender, OldNewValueEventArgs<TagsSortMode> e)
		{
			RefreshTreeView();
		}

		private void OnStateServiceTagsTreeViewModeChangedEventHandler(object sender, OldNewValueEventArgs<TagsTreeViewMode> e)
		{
			// Always unsubscribes, then resubscribes only for Pinned, so at most one subscription
			// exists whichever way the mode changes.
			StateService.ItemsSelection.ItemsSelectionChanged -= OnItemsSelectionChangedEventHandler;

			if(e.NewValue == TagsTreeViewMode.Pinned)
				StateService.ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;

			RefreshShowTagUntagCheckbox();
			RefreshItemsSelectionTaggedState();
		}

		#endregion

		#region TagsState Event Handlers

		private void OnStateServiceTagsSearchModeEnteredEventHandler(object sender, EventArgs e)
		{
			ResetCollection();
		}

		private void OnStateServiceTagsSearchModeExitedEventHandler(object sender, EventArgs e)
		{
			ResetCollection();
		}

		#endregion

		#region RootTagsContainer Event Handlers

		private void OnTagsContainerTagsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ITag>> e)
		{
			// Root-tag removals are applied on the dispatcher.
			Dispatcher.BeginInvoke(() =>
									   {
										   foreach(ITag c in e.Value)
											   RemoveRootTagViewModel(c);
									   });
		}

		private void OnTagsContainerTagsAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<ITag>> e)
		{
			// Root tags added during search mode are ignored. The error handler logs failures from
			// the queued work.
			Dispatcher.QueueWorkAsync(() =>
					 {
						 if(StateService.TagsMode == SupplyMode.Search)
							 return;

						 foreach(ITag t in e.Value)
							 AddTagViewModel(t);
					 }).CaptureContext().OnError(ex =>
											{
												Task.Run(() => Log.Error(ex, "Error while handling RootTagsContainer.TagAdded event"));
											});
		}

		#endregion

		#region MessageBus Event Handlers

		/// <summary>
		/// In ordering-priority sort a name change does not move the tag, so no re-sort is needed.
		/// </summary>
		private void OnTagNameChangedDomainEventHandler(TagNameChanged evnt)
		{
			            Dispatcher.BeginInvoke(() =>
			            						   {
													 		// In any other sort mode the node's containing
													 		// collection views are refreshed, so its position is
													 		// recomputed.
													 		if(StateService.TagsSortMode != TagsSortMode.ByOrderingPriority)
															{
																TagTreeNodeViewModel vm = FindNodeByWrappedObject(evnt.Tag) as TagTreeNodeViewModel;

																if(vm != null)
																	vm.RefershContainingCollectionViews();
															}
			            						   }, DispatcherPriority.SystemIdle);
		}

		private void OnTagParentChangedDomainEventHandler(TagParentChanged evnt)
		{
			// SystemIdle priority defers the re-sort until the dispatcher is otherwise idle.
			Dispatcher.BeginInvoke(() =>
									   {
										   TagTreeNodeViewModel vm = FindNodeByWrappedObject(evnt.Tag) as TagTreeNodeViewModel;

										   if(vm != null)
											   vm.RefershContainingCollectionViews();
									   }, DispatcherPriority.SystemIdle);
		}

		private void OnChildTagPositionChangedDomainEventHandler(ChildTagPositionChanged evnt)
		{
			Dispatcher.BeginInvoke(() =>
									   {
										   TagTreeNodeViewModel vm = FindNodeByWrappedObject(evnt.Tag) as TagTreeNodeViewModel;

										   if(vm != null)
											   vm.RefreshChildrenCollectionView();
									   }, DispatcherPriority.SystemIdle);
		}

		private void OnNewIconsUnloadedDomainEventHandler(IconsUnloaded evnt)
		{
			ReloadIcons();
		}

		private void OnNewIconsLoadedDomainEventHandler(NewIconsLoaded evnt)
		{
			ReloadIcons();
		}

		private void OnLoadWorkspaceDataFinishedDomainEventHandler(LoadWorkspaceDataFinished evnt)
		{
			// LoadTagsFromContainerOnInitialDataLoad is async void. The finally block therefore
			// runs when that method reaches its first await, which can be before the saved
			// selection has been restored.
			Dispatcher.BeginInvoke(() =>
				                   {
										try
										{
											LoadTagsFromContainerOnInitialDataLoad();
										}
								        finally
										{
											mLoadingIndicatorHelper.Stop();
											RefreshFirstLevelView();
										}
				                   });
		}

		#endregion

		/// <summary>
		/// Handles selection made by the user on a node. The tree never keeps both a tag and its
		/// ancestor selected, so selecting a node first deselects conflicting nodes, and the
		/// resulting change is pushed to TagsSelection. Inside an atomic selection the push waits
		/// for OnAtomicSelectionEndedEventHandler.
		/// </summary>
		protected override void OnNodeIsSelectedChanged(TreeNodeBaseViewModel<ITag> nodevm, bool newValue)
		{
			if(mNodeIsSelectedChangedGuard.IsActive)
				return;

			ITag addedTag = null;
			ITag removedTag = null;
			List<ITag> removedCatagories = null;

			if(newValue)
			{
				List<TreeNodeBaseViewModel<ITag>> deselected = ManageTreeSelectionState(nodevm);

				mSelectedNodes.Add(nodevm);
				addedTag = nodevm.WrappedObject;

				if(deselected.Count == 1)
				{
					removedTag = deselected[0].WrappedObject;
					mSelectedNodes.Remove(deselected[0]);
				}
				else if(deselected.Count > 0)
				{
					removedCatagories = new List<ITag>(deselected.Select(vm => vm.WrappedObject));
					mSelectedNodes.RemoveRange(deselected);
				}
			}
			else
			{
				mSelectedNodes.Remove(nodevm);
				removedTag = nodevm.WrappedObject;
			}

			if(!mAtomicSelectionHelper.IsInAtomicSelection)
			{
				mCurrentTagsChangedGuard.ActivateFor(() =>
														 {
															 // A lone addition or a lone removal uses the
															 // single-tag call. Mixed changes go into one batch.
															 // For example, with A/B selected, selecting A
															 // deselects A/B, so A is added and A/B removed in a
															 // single batch.
															 if(addedTag != null && removedTag == null && removedCatagories == null)
																 TagsSelection.AddTagToSelection(addedTag);
															 else if(removedTag != null && addedTag == null && removedCatagories == null)
																 TagsSelection.RemoveTagFromSelection(removedTag);
															 else
															 {
																 using(var atomicSelecitonGuard = TagsSelection.BeginAddRemoveTags())
																 {
																	 if(addedTag != null)
																		 atomicSelecitonGuard.Add(addedTag);

																	 if(removedTag != null)
																		 atomicSelecitonGuard.Remove(removedTag);
																	 else if(removedCatagories != null)
																		 atomicSelecitonGuard.Remove(removedCatagories);
																 }
															 }
														 });
			}
		}

		private void OnAtomicSelectionEndedEventHandler(object sender, EventArgs e)
		{
			// After an atomic selection ends, the whole of mSelectedNodes replaces TagsSelection
			// in one call.
			mCurrentTagsChangedGuard.ActivateFor(() =>
													 {
														 var tagsSelection = mSelectedNodes.Select(n => n.WrappedObject);
														 TagsSelection.SetSelectedTags(tagsSelection);
													 });
		}

		private void OnTagsSelectionChangedEventHandler(object sender, SelectedTagsChangedEventArgs e)
		{
			// Ignored before the tree is built, and while this class is pushing its own change, so
			// the change does not echo back.
			if(!mIsCollectionInitialized || mCurrentTagsChangedGuard.IsActive)
				return;

			mNodeIsSelectedChangedGuard.ActivateFor(
				() =>
					{
						// Old tags are deselected before new ones are selected, so a tag present
						// in both lists ends up selected. Tags that have no node in the tree are
						// skipped.
						foreach(var tag in e.OldValue)
						{
							TreeNodeBaseViewModel<ITag> vm = FindNodeByWrappedObject(tag);

							if(vm != null)
								if(vm.IsSelected)
								{
									vm.IsSelected = false;
									mSelectedNodes.Remove(vm);
								}
						}
						foreach(var tag in e.NewValue)
						{
							TreeNodeBaseViewModel<ITag> vm = FindNodeByWrappedObject(tag);

							if(vm != null)
								if(!vm.IsSelected)
								{
									vm.IsSelected = true;
									mSelectedNodes.Add(vm);
									vm.EnsureVisible();
								}
						}
					});

			// A non-empty new selection asks the mediator to activate the tags panel.
			// SelectedTagsChanged is raised in either case.
			if(e.NewValue.Any())
				MessageMediator.SendMessage("ActivateTagsPanel");

			RaiseSelectedTagsChanged();
		}

		private List<TreeNodeBaseViewModel<ITag>> ManageTreeSelectionState(TreeNodeBaseViewModel<ITag> newSelectedNodeVM)
		{
			List<TreeNodeBaseViewModel<ITag>> deselected = new List<TreeNodeBaseViewModel<ITag>>();

			mNodeIsSelectedChangedGuard.ActivateFor(() =>
														{
															// When any ancestor is selected, only the first one
															// found is deselected. Otherwise every selected
															// descendant is deselected. The guard keeps these
															// flag changes out of OnNodeIsSelectedChanged.
															TreeNodeBaseViewModel<ITag> ancnestor = mTreeAdapter.Ancestors(newSelectedNodeVM).FirstOrDefault(a => a.IsSelected);

															if(ancnestor != null)
																deselected.Add(ancnestor);
															else
															{
																var descendenst = mTreeAdapter.Descendants(newSelectedNodeVM).Where(d => d.IsSelected);
																deselected.AddRange(descendenst);
															}

															foreach(TreeNodeBaseViewModel<ITag> vm in deselected)
																vm.IsSelected = false;
														});

			return deselected;
		}

		private void SyncSelectedTags()
		{
			// Rebuilds mSelectedNodes from TagsSelection. Tags that have no node in the tree are
			// skipped.
			mNodeIsSelectedChangedGuard.ActivateFor(() =>
														{
															foreach(TreeNodeBaseViewModel<ITag> vm in mSelectedNodes)
																vm.IsSelected = false;

															mSelectedNodes.Clear();

															foreach(ITag tag in TagsSelection.SelectedTags)
															{
																TreeNodeBaseViewModel<ITag> vm = FindNodeByWrappedObject(tag);

																if(vm != null)
																{
																	vm.IsSelected = true;
																	vm.EnsureVisible();
																	mSelectedNodes.Add(vm);
																}
															}
														});
		}

		internal void RefreshItemsSelectionTaggedState()
		{
			SelectionTaggedStateProcessor.Process(
				GetTypedFirstLevelChildren().DescendantsAndSelf(), StateService.ItemsSelection.SelectedItems);
		}

		/// <summary>
		/// Placeholders are skipped. With no selected items nothing happens. The All state tags
		/// every selected item, and any other state untags them.
		/// </summary>
		internal void ProcessSelectionTaggedState(TagTreeNodeViewModel nodevm, SelectionTaggedState taggedState)
		{
			if(nodevm is NewTagPlaceholderTreeNodeViewModel)
				return;

			var selectedItems = StateService.ItemsSelection.GetAllSelectedItems();

			if(selectedItems.Any())
			{
				Task<ActionResult> tagUntagAction = null;

				if(taggedState == SelectionTaggedState.All)
					tagUntagAction = ItemsTaggingService.TagItemsAsync(selectedItems, nodevm.WrappedObject);
				else
					tagUntagAction = ItemsTaggingService.UntagItemsAsync(selectedItems, nodevm.WrappedObject);

				CancellationTokenSource cts = new CancellationTokenSource();

				// The node shows a loading state only if the operation is still running after the
				// delay; the completion handlers cancel the delay token first.
				Task.Delay(TimeSpan.FromSeconds(OpertaionsLoadingDelayInSeconds), cts.Token)
					.CaptureContext()
					.WhenFinishes(() =>
					              	{
										if(!cts.IsCancellationRequested)
					              			nodevm.StartLoading();
					              	});

				tagUntagAction.CaptureContext().OnError(ex =>
				                       	{
											cts.Cancel();
				                       		nodevm.StopLoading();
											// After an exception or a failed result, the tagged
											// state is recomputed from the item selection, so the
											// checkbox reflects what actually happened.
											RefreshItemsSelectionTaggedState();
				                       	})
					.WhenDone(result =>
				                  	{
										cts.Cancel();
				                  		nodevm.StopLoading();

				                  		if(result.HasFailed)
				                  			RefreshItemsSelectionTaggedState();
				                  	});
			}
		}

		private void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
		{
			RefreshShowTagUntagCheckbox();
			RefreshItemsSelectionTaggedState();
		}

		#region Asserts

		/// <summary>
		/// Calls to this method are compiled only in DEBUG builds. It builds a set of tags from
		/// mSelectedNodes and a set from the nodes flagged IsSelected across the tree, and compares
		/// the two.
		/// </summary>
		[Conditional("DEBUG")]
		private void AssertSelectionIsInSync()
		{
			HashSet<ITag> tags1 = new HashSet<ITag>(mSelectedNodes.Select(vm => vm.WrappedObject));
			HashSet<ITag> tags2 = new HashSet<ITag>(GetTypedFirstLevelChildren().DescendantsAndSelf().Where(vm => vm.IsSelected).Select(vm => vm.WrappedObject));

			tags1.SetEquals(tags2);
		}

		#endregion
	}
}
