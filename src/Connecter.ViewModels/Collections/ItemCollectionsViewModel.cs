/*
 * Keeps the collections panel's list of item collections and their groups in step with the
 * collection and group containers, the shared collection selection and the user's edits. Setup
 * runs once the application reports it is fully initialized: it subscribes to container and
 * message-bus events, and the initial fill happens when loading-finished arrives. Container events
 * are marshalled through the dispatcher and rebuild top-level entries in mItems, which the UI sees
 * through a name-sorted view. Adding an entry is two-step: Begin puts an editable placeholder in
 * the list, End asks the manager to create it, and the container's Added event swaps the
 * placeholder for the real entry. When the feature is unavailable or has nothing to show, a fixed
 * set of sample entries and an explanatory text fill the panel instead.
 */
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Connecter.ViewModels.Collections
{
    /// <summary>
    /// Shared creation policy means one instance serves every importer, so its state (selection,
    /// placeholders, feature state) is common to all views bound to it.
    /// </summary>
    [ExportViewModel("ItemCollectionsViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemCollectionsViewModel : DropHandlingViewModelBase, IMouseButtonDownInputHandler
    {
        /// <summary>
        /// Workspace setting under which the selected collection IDs are saved at shutdown and read
        /// back on the initial load, as a ';'-separated list of longs.
        /// </summary>
        private const ushort SelectedCollectionIDsSettingKey = 2008;

        /// <summary>
        /// Both selection directions run through this one guard: view model to model when an atomic
        /// selection ends, and model to view models when the shared selection changes.
        /// </summary>
        private readonly EventCascadeGuard mSelectionGuard;
        /// <summary>
        /// Placeholder view models created by BeginAddNewCollection/BeginAddNewGroup that wait for
        /// the matching container entity to appear; the Added handlers remove them by name match.
        /// </summary>
        private readonly List<ItemCollectionsItemViewModelBase> mAddNewElementsViewModels;
        /// <summary>
        /// Elements in the middle of a user-requested delete; set for the duration of
        /// DeleteElements so OnItemsCollectionRemovedFromGroupEventHandler can tell a removal
        /// caused by deletion from a real ungrouping.
        /// </summary>
        private ImmutableArray<ItemCollectionsItemViewModelBase> mElementsToRemoveViewModels;
        /// <summary>
        /// Holds only top-level entries: root collections, groups and placeholders; collections
        /// inside a group live in that group's view model.
        /// </summary>
        private readonly ObservableCollectionEx<ItemCollectionsItemViewModelBase> mItems;
        private readonly ListCollectionView mItemsCollectionView;
        private bool mIsLoading;
        private string mDisabledFeatureText;
        private FeatureUIState mFeatureState;

        /// <summary>
        /// The message dialog is imported NonShared, so this view model gets its own dialog
        /// instance even though it is itself shared.
        /// </summary>
        [ImportingConstructor]
        public ItemCollectionsViewModel(IItemsManager itemsManager,
                                        [Import(typeof(IMessageDialog), RequiredCreationPolicy = CreationPolicy.NonShared)] IMessageDialog messageDialog, 
                                        IDispatcherService dispatcher,
                                        ISettingsManager settingsManager,
                                        IMessageMediator messageMediator,
                                        ICurrentStateService currentStateService,
                                        IItemCollectionsManager itemCollectionsManager,
                                        IItemCollectionsContainer itemCollectionsContainer,
                                        IPopupNotificationsQueue popupNotificationsQueue,
                                        IItemCollectionGroupsContainer itemsCollectionGroupsContainer,
                                        IDragDropDataObjectManager dragDropDataObjectManager)
        {
            mSelectionGuard = new EventCascadeGuard();
            mAddNewElementsViewModels = new List<ItemCollectionsItemViewModelBase>();
            mElementsToRemoveViewModels = ImmutableArray<ItemCollectionsItemViewModelBase>.Empty;

            Dispatcher = dispatcher;

            ItemsManager = itemsManager;
            MessageDialog = messageDialog;
            SettingsManager = settingsManager;
            MessageMediator = messageMediator;
            CurrentStateService = currentStateService;
            ItemCollectionsManager = itemCollectionsManager;
            ItemCollectionsContainer = itemCollectionsContainer;
            PopupNotificationsQueue = popupNotificationsQueue;
            ItemsCollectionGroupsContainer = itemsCollectionGroupsContainer;
            DragDropDataObjectManager = dragDropDataObjectManager;

            mItems = new ObservableCollectionEx<ItemCollectionsItemViewModelBase>();
            mItemsCollectionView = new ListCollectionView(mItems);
            // Sorting is done by the view, not by insertion order, so entries can be appended to
            // mItems anywhere and still show in name order.
            mItemsCollectionView.CustomSort = IContainNameComparer.Instance;

            AddCollectionCommand = new DelegateCommand(AddCollectionCommandAction);
            AddGroupCommand = new DelegateCommand(AddGroupCommandAction);
            AtomicSelectionHelper = new AtomicSelection();
            // When a multi-item selection gesture finishes, the view-model selection is pushed
            // into the shared model selection in one step.
            AtomicSelectionHelper.Ended += OnAtomicSelectionEndedEventHandler;

            ElementContextMenuViewModel = new CommonContextMenuWithTargetViewModel(
                new ViewModelCommandGroup(1, new RenameItemsCollectionContextMenuCommand(this),
                                             new UngroupCollectionsContextMenuCommand(this),
                                             new DeleteElementsContextMenuCommand(this),
                                             new RemoveCollectionFromGroupContextMenuCommand(this)),
                new ViewModelCommandGroup(2, new CreateNewCollectionContextMenuCommand(this)));

            // Changing fires before the menu opens (snapshot the context) and Changed fires after
            // it closes (drop it); see the two handlers below.
            ElementContextMenuViewModel.PropertyChanging += OnElementContextMenuViewModelPropertyChangingEventHandler;
            ElementContextMenuViewModel.PropertyChanged += OnElementContextMenuViewModelPropertyChangedEventHandler;

            CollectionsSelection.Changed += OnCollectionSelectionChangedEventHandler;

            // No container data is touched here; the real setup waits for the fully-initialized
            // message.
            MessageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler);
            MessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnAppShuttingDownMessageHandler);
        }

        internal IItemsManager ItemsManager { get; private set; }

        internal IMessageDialog MessageDialog { get; private set; }

        internal IDispatcherService Dispatcher { get; private set; }

        internal ISettingsManager SettingsManager { get; private set; }

        internal IMessageMediator MessageMediator { get; private set; }

        internal ICurrentStateService CurrentStateService { get; private set; }

        internal IItemCollectionsManager ItemCollectionsManager { get; private set; }

        internal IItemCollectionsContainer ItemCollectionsContainer { get; private set; }

        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        internal IItemCollectionGroupsContainer ItemsCollectionGroupsContainer { get; private set; }

        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }

        /// <summary>
        /// The selection is owned by the current-state service and shared beyond this panel;
        /// view-model IsSelected flags mirror it.
        /// </summary>
        internal ISelection<IItemsCollection> CollectionsSelection => CurrentStateService.CollectionsSelection;

        /// <summary>
        /// Snapshot of what the open context menu acts on; non-null only while the menu is open.
        /// </summary>
        internal ItemsCollectionsContextMenuContext ContextMenuContext { get; private set; }

        internal CommonContextMenuWithTargetViewModel ElementContextMenuViewModel { get; private set; }

        #region Public properties

        public AtomicSelection AtomicSelectionHelper { get; private set; }

        public DelegateCommand AddCollectionCommand { get; private set; }

        /// <summary>
        /// Bind to this sorted view rather than to mItems so the CustomSort comparer applies.
        /// </summary>
        public ICollectionView Items => mItemsCollectionView;

        public bool IsLoading
        {
            get => mIsLoading;
            // Private setter: loading is started when the container subscriptions are made and
            // ended when the loading-finished event is handled.
            private set
            {
                if (mIsLoading == value) return;
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string DisabledFeatureText
        {
            get => mDisabledFeatureText;
            set
            {
                // Ordinal comparison, so a change of case alone still raises PropertyChanged.
                if (String.Equals(mDisabledFeatureText, value)) return;
                mDisabledFeatureText = value;
                OnPropertyChanged(nameof(DisabledFeatureText));
            }
        }

        public FeatureUIState FeatureState
        {
            get => mFeatureState;
            set
            {
                // The equality check means ExitEmptyStateIfNecessary can set Active repeatedly
                // without clearing anything twice.
                if (mFeatureState == value) return;

                var oldValue = mFeatureState;
                mFeatureState = value;

                OnPropertyChanged(nameof(FeatureState));

                // Called after PropertyChanged, so bindings already see the new state when items
                // are cleared or replaced.
                OnFeatureStateChanged(oldValue, mFeatureState);
            }
        }

        /// <summary>
        /// Leaving any non-Active state clears the text and disposes every current item, which
        /// removes the sample entries; entering a non-Active state sets the matching text and adds
        /// the samples. Example: Empty to Active clears the six samples and adds nothing; Active to
        /// Disabled keeps the current items, sets the server text and appends the samples.
        /// </summary>
        private void OnFeatureStateChanged(FeatureUIState oldValue, FeatureUIState newValue)
        {
            if (oldValue != FeatureUIState.Active)
            {
                DisabledFeatureText = null;
                ClearItems();
            }

            if (newValue != FeatureUIState.Active)
            {
                if (newValue == FeatureUIState.Disabled)
                {
                    DisabledFeatureText = "Use Collections to organize personal selections of assets for 1-click access. Get with Connecter Server.";
                }
                else if (newValue == FeatureUIState.Empty)
                {
                    DisabledFeatureText = "Use Collections to organize personal selections of assets for 1-click access. Click the + button to add a collection.";
                }

                GenerateDummyCollections();
            }
        }

        #endregion
        
        /// <summary>
        /// Adds six fixed top-level sample entries (three root collections and three groups) built
        /// from names and count labels only, with no underlying collection or group object behind
        /// them.
        /// </summary>
        private void GenerateDummyCollections()
        {
            // collection only
            mItems.Add(new ItemCollectionViewModel(this, "Misc plants (V-ray)", "(24)"));

            // a group with one collection
            mItems.Add(new ItemCollectionsGroupViewModel(this, "Project_Mike 07.21", new[] { new ItemCollectionViewModel(this, "Misc plants (V-ray)", "(24)") }));

            // a group with one collection
            mItems.Add(new ItemCollectionsGroupViewModel(this, "Project_London 06.22", new[] { new ItemCollectionViewModel(this, "Misc plants (V-ray)", "(24)") }));

            // a group with multiple collections
            mItems.Add(new ItemCollectionsGroupViewModel(this, "Project_Mike 07.21", false, new[] {
                                                         new ItemCollectionViewModel(this, "Furnishing", "(18)"),
                                                         new ItemCollectionViewModel(this, "Textiles", "(2)"),
                                                         new ItemCollectionViewModel(this, "z_TEMP", string.Empty) }));

            // collection only
            mItems.Add(new ItemCollectionViewModel(this, "R_Collection", "(56)"));

            mItems.Add(new ItemCollectionViewModel(this, "S_Collection", "(11)"));
        }

        #region Commands

        /// <summary>
        /// Only top-level groups are checked; the first selected one receives the new collection,
        /// otherwise it goes to the root.
        /// </summary>
        private void AddCollectionCommandAction()
        {
            var selectedGroup = mItems.OfType<ItemCollectionsGroupViewModel>().FirstOrDefault(vm => vm.IsSelected);
            BeginAddNewCollection(selectedGroup);
        }

        public DelegateCommand AddGroupCommand { get; private set; }

        private void AddGroupCommandAction()
        {
            BeginAddNewGroup();
        }

        #endregion Commands

        #region IMouseButtonDownInputHandler implementation

        /// <summary>
        /// A left click on the panel clears both the shared selection and every element's flags,
        /// including collections nested in groups, and ends any inline editing; other buttons are
        /// not handled and return false.
        /// </summary>
        public bool MouseButtonDown(MouseButtonInputEvent mouseButtonInputEvent)
        {
            if (mouseButtonInputEvent.IsForLeftButton)
            {
                CollectionsSelection.Clear();

                foreach (var element in EnumerateElements())
                {
                    element.IsSelected = false;
                    element.IsInEditMode = false;
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Drag&Drop

        /// <summary>
        /// Entering drop mode and completing a drop use the same test, so the panel only highlights
        /// for drops it will accept.
        /// </summary>
        protected override bool CanEnterDropMode(DataObject data)
        {
            return CanCompleteDrop(data);
        }

        /// <summary>
        /// Accepts only a non-empty set of collections that are all in a group; dropping them on
        /// the panel ungroups them. A null or empty payload is rejected.
        /// </summary>
        protected override bool CanCompleteDrop(DataObject data)
        {
            var collections = data.GetItemsCollections();
            return collections != null && collections.Any() && collections.All(c => c.IsInGroup());
        }

        /// <summary>
        /// async void: the try/catch is the only place failures are seen, and they end in a log
        /// entry plus a popup rather than propagating.
        /// </summary>
        protected override async void CompleteDrop(DataObject data)
        {
            var collections = data.GetItemsCollections();
            if (collections != null && collections.Any())
            {
                try
                {
                    await ItemCollectionsManager.RemoveCollectionsFromGroupsAsync(collections);
                }
                catch (Exception ex)
                {
                    // Logging runs on a thread-pool task so the handler does not wait for it.
                    Task.Run(() => Log.Error(ex, "Error while ungrouping collections"));
                    PopupNotificationsQueue.PushErrorNotification("Error while ungrouping collections");
                }
            }
        }

        #endregion

        /// <summary>
        /// A ListCollectionView with CustomSort does not re-sort when a property inside an item
        /// changes, so callers use this to re-apply the sort.
        /// </summary>
        internal void RefreshItems()
        {
            mItemsCollectionView.Refresh();
        }

        internal void DeleteSelection()
        {
            // ToArray takes a fixed snapshot, because deleting changes IsSelected flags and
            // DeleteElements walks the sequence several times.
            DeleteElements(EnumerateSelectedElements().ToArray());
        }

        /// <summary>
        /// Asks for confirmation, marks every element as being deleted, deletes standalone
        /// collections one by one, then deletes groups. Each failure restores only that element's
        /// state and notifies; the loop carries on with the rest.
        /// </summary>
        internal async void DeleteElements(IEnumerable<ItemCollectionsItemViewModelBase> elements)
        {
            var result = await MessageDialog.ShowQuestionWithWarningAsync("Are you sure you want to delete this collection?\nThere is no undo!",
                                                                          "Yes, Delete", 
                                                                          "No");
            // Any answer other than Yes, including a closed dialog, cancels without changing
            // anything.
            if (result != MessageDialogResult.Yes) return;

            // Published before the first delete call so removal-from-group events raised by it are
            // recognised and ignored.
            mElementsToRemoveViewModels = elements.ToImmutableArray();

            try
            {
                foreach (var element in elements)
                {
                    element.EnterDeleteState();
                }
                
                var groupViewModels = elements.OfType<ItemCollectionsGroupViewModel>().ToArray();
                foreach (var collectionVM in elements.OfType<ItemCollectionViewModel>()) // all remaining elements in the collection are collections, no groups (groups can't be nested)
                {
                    // A collection inside a group that is also being deleted goes away with the
                    // group; deleting it separately would request the same removal twice.
                    if (groupViewModels.Any(gvm => gvm.ItemsInternal.Contains(collectionVM))) // no need to delete explicitly 
                        continue;

                    try
                    {
                        await ItemCollectionsManager.DeleteCollectionAsync(collectionVM.Collection);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while deleting collection");
                        collectionVM.ExitDeleteState();
                        PopupNotificationsQueue.PushErrorNotification("Error while deleting collection");
                    }
                }

                // delete groups must be last as they might have collections in them
                foreach (var groupVM in groupViewModels)
                {
                    try
                    {
                       await ItemCollectionsManager.DeleteGroupAsync(groupVM.Group);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while deleting group");
                        groupVM.ExitDeleteState();
                        PopupNotificationsQueue.PushErrorNotification("Error while deleting group");
                    }
                }
            }
            finally
            {
                // Cleared in finally so a failed delete does not leave later ungroup events
                // suppressed.
                mElementsToRemoveViewModels = ImmutableArray<ItemCollectionsItemViewModelBase>.Empty;
            }
        }

        #region Working with collections

        /// <summary>
        /// Switching to Active first matters: from the Empty state this disposes the sample entries
        /// before the placeholder is added. Example: empty panel with six samples, user presses +
        /// with nothing selected; FeatureState goes Empty to Active, ClearItems runs, and the list
        /// then holds only the placeholder.
        /// </summary>
        internal void BeginAddNewCollection(ItemCollectionsGroupViewModel groupVM)
        {
            try
            {
                ExitEmptyStateIfNecessary();

                var vm = new AddNewCollectionViewModel(this, groupVM, "New collection");
                mAddNewElementsViewModels.Add(vm);
                
                if (groupVM != null)
                {
                    var group = groupVM.Group;
                    groupVM.AddCollection(vm);
                    // Expands the group so the new placeholder inside it is visible for editing.
                    groupVM.IsCollapsed = false;
                }
                else
                {
                    mItems.Add(vm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding collection");
                PopupNotificationsQueue.PushErrorNotification("Error while adding collection");
            }
        }

        /// <summary>
        /// Only asks the manager to create the collection; the placeholder stays in place until the
        /// container's Added event reports an entity with the same name.
        /// </summary>
        internal async void EndAddNewCollection(AddNewCollectionViewModel addNewCollectionViewModel)
        {
            try
            {
                IItemsCollectionGroup group = null;

                if (addNewCollectionViewModel.GroupViewModel != null)
                {
                    group = addNewCollectionViewModel.GroupViewModel.Group;
                }

                // ConfigureAwait(false) is harmless here because nothing after the await touches
                // the UI; list updates arrive through the dispatcher-marshalled container
                // handlers.
                await ItemCollectionsManager.AddCollectionAsync(addNewCollectionViewModel.Name, group).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding collection");
                PopupNotificationsQueue.PushErrorNotification("Error while adding collection");
            }
        }
        #endregion Working with collections

        #region Working with groups

        /// <summary>
        /// Groups are always added at the top level; no group selection is consulted.
        /// </summary>
        internal void BeginAddNewGroup()
        {
            try
            {
                ExitEmptyStateIfNecessary();

                var vm = new AddNewCollectionGroupViewModel(this, "New group");
                mAddNewElementsViewModels.Add(vm);

                mItems.Add(vm);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding group");
                PopupNotificationsQueue.PushErrorNotification("Error while adding group");
            }
        }

        /// <summary>
        /// As with collections, the placeholder is replaced later by
        /// OnItemsCollectionGroupsContainerEntitiesAddedEventHandler once a group with this name
        /// appears.
        /// </summary>
        internal async void EndAddNewGroup(AddNewCollectionGroupViewModel addNewGroupVM)
        {
            try
            {
                await ItemCollectionsManager.AddGroupAsync(addNewGroupVM.Name).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while adding group");
                PopupNotificationsQueue.PushErrorNotification("Error while adding group");
            }
        }
        #endregion Working with groups

        #region Drag & Drop

        /// <summary>
        /// Only calls the manager; the list is updated by the ItemsCollectionAddedToGroup event,
        /// which removes the root entry.
        /// </summary>
        internal async void MoveCollectionsToGroup(ItemCollectionsGroupViewModel itemCollectionsGroupViewModel, IEnumerable<IItemsCollection> collections)
        {
            try
            {
                await ItemCollectionsManager.AddCollectionsToGroupAsync(itemCollectionsGroupViewModel.Group, collections);
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while moving collection to group"));
                PopupNotificationsQueue.PushErrorNotification("Error while moving collections to group");
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// The new view model copies the current model selection, so an entry rebuilt after a
        /// container change keeps its highlight.
        /// </summary>
        internal ItemCollectionViewModel CreateViewModel(IItemsCollection collection, ItemCollectionsGroupViewModel groupVM = null)
        {
            var vm = new ItemCollectionViewModel(this, groupVM, collection);

            if (CurrentStateService.CollectionsSelection.IsSelected(collection))
                vm.IsSelected = true;

            return vm;
        }

        /// <summary>
        /// async void: the root collections and groups are added synchronously, but the caller
        /// resumes at the first await, so IsLoading turns false and the empty check runs before the
        /// saved selection has been restored.
        /// </summary>
        private async void LoadEntitiesFromContainerOnInitialDataLoad()
        {
            try
            {
                AddRootCollections(ItemCollectionsContainer);
                AddGroups(ItemsCollectionGroupsContainer);

                // load selection
                var settingsProvider = SettingsManager.ActiveWorkspace.SettingsProvider;
                var selectionCollectionIDs = settingsProvider.GetLongValues(SelectedCollectionIDsSettingKey, ';');
                // With no saved IDs the container lookup is skipped and the current selection is
                // left as it is.
                if (selectionCollectionIDs.Any())
                {
                    var collections = await ItemCollectionsContainer.GetByCollectionIDsAsync(selectionCollectionIDs);
                    if (collections.Any())
                    {
                        CollectionsSelection.SetSelection(collections);
                    }
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while initializing collections and groups"));
            }
        }

        /// <summary>
        /// Each item is disposed before the list is emptied, so removed entries release whatever
        /// they hold.
        /// </summary>
        private void ClearItems()
        {
            foreach (var item in mItems)
            {
                item.Dispose();
            }
            mItems.Clear();
        }

        private void AddGroups(IEnumerable<IItemsCollectionGroup> groups)
        {
            foreach(var group in groups) 
                mItems.Add(CreateViewModel(group));
        }

        private void AddRootCollection(IItemsCollection collection)
        {
            AddRootCollections(new IItemsCollection[] { collection });
        }

        private void AddRootCollections(IEnumerable<IItemsCollection> collections)
        {
            // Collections already in a group are left to their group's view model; only ungrouped
            // ones become top-level entries.
            foreach (var element in collections.Where(e => e.IsNotInGroup())) // add only collections that are not in a group
            {
                mItems.Add(CreateViewModel(element, groupVM: null));
            }
        }

        private void RemoveGroups(IEnumerable<IItemsCollectionGroup> groups)
        {
            foreach (var group in groups)
            {
                // items are destroyed by the container

                var groupVM = EnumerateGroups().FirstOrDefault(vm => ReferenceEquals(vm.Group, group));
                // A group that has no view model here is skipped silently.
                if (groupVM != null)
                {
                    // remove explicitly since container doesn't        
                    groupVM.IsSelected = false;
                    groupVM.Dispose();
                    mItems.Remove(groupVM);
                }
            }
        }

        /// <summary>
        /// removeFromSelection is false when a collection moves into a group: it still exists, so
        /// only its root entry goes while the shared selection keeps it.
        /// </summary>
        private void RemoveRootCollection(IItemsCollection collectionVM, bool removeFromSelection = true)
        {
            RemoveRootCollections(new IItemsCollection[] { collectionVM }, removeFromSelection);
        }

        /// <summary>
        /// Looks up only top-level collection entries by reference. Selected ones are deselected
        /// and gathered, and the shared selection is trimmed once at the end instead of once per
        /// collection. Collections with no root entry are skipped.
        /// </summary>
        private void RemoveRootCollections(IEnumerable<IItemsCollection> collections, bool removeFromSelection = true)
        {
            var deselectedCollections = new List<IItemsCollection>();

            foreach (var collection in collections)
            {
                var collectionVM = EnumerateRootCollections().FirstOrDefault(vm => ReferenceEquals(vm.Collection, collection));
                if (collectionVM != null)
                {
                    if (collectionVM.IsSelected)
                    {
                        collectionVM.IsSelected = false;
                        deselectedCollections.Add(collectionVM.Collection);
                    }

                    collectionVM.Dispose();
                    mItems.Remove(collectionVM);
                }
            }

            if (removeFromSelection && deselectedCollections.Any())
            {
                CollectionsSelection.RemoveRange(deselectedCollections);
            }
        }

        private ItemCollectionsGroupViewModel CreateViewModel(IItemsCollectionGroup group)
        {
            // Child view models are built before the group view model exists, so each is created
            // here without a group reference.
            return new ItemCollectionsGroupViewModel(this, group, group.Collections.Select(c => CreateViewModel(c)).ToArray());
        }

        /// <summary>
        /// When the right-clicked element is not selected, the menu acts on it alone; when it is
        /// selected, the menu acts on the whole current selection. On failure the context has no
        /// target but still carries the selection.
        /// </summary>
        private ItemsCollectionsContextMenuContext CreateContextMenuContext()
        {
            try
            {
                var target = (ItemCollectionsItemViewModelBase)ElementContextMenuViewModel.Target;
                // A target that is neither a collection nor a group also falls through to the
                // selection-based context.
                if (!target.IsSelected) // need to create new context only if target item is not selected, otherwise can use selection from model
                {
                    if (target is ItemCollectionViewModel)
                    {
                        var collections = new ItemCollectionViewModel[] { (ItemCollectionViewModel)target };
                        // Arguments are the target, the groups, the collections and all affected
                        // elements; for a single collection the last two are the same array.
                        return new ItemsCollectionsContextMenuContext(target, new ItemCollectionsGroupViewModel[] { }, collections, collections);
                    }

                    if (target is ItemCollectionsGroupViewModel)
                    {
                        var groups = new ItemCollectionsGroupViewModel[] { (ItemCollectionsGroupViewModel)target };
                        return new ItemsCollectionsContextMenuContext(target, groups, new ItemCollectionViewModel[] { }, groups);
                    }
                }
                
                // something is selected
                return new ItemsCollectionsContextMenuContext(target, EnumerateSelectedGroups().ToArray(), EnumerateSelectedCollections().ToArray(), EnumerateSelectedElements().ToArray());
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while creating context menu"));
                return new ItemsCollectionsContextMenuContext(null, EnumerateSelectedGroups().ToArray(), EnumerateSelectedCollections().ToArray(), EnumerateSelectedElements().ToArray());
            }
        }

        /// <summary>
        /// Top-level only; collections nested inside groups are not returned.
        /// </summary>
        private IEnumerable<ItemCollectionViewModel> EnumerateRootCollections()
        {
            return mItems.OfType<ItemCollectionViewModel>();
        }
        
        /// <summary>
        /// Flattens groups into their collections and yields every other top-level entry as a
        /// collection; groups themselves are not returned.
        /// </summary>
        private IEnumerable<ItemCollectionViewModel> EnumerateAllCollections()
        {
            foreach(var item in mItems)
            {
                if (item is ItemCollectionsGroupViewModel group)
                {
                    foreach(ItemCollectionViewModel collection in group.Items) yield return collection;
                }
                else
                {
                    yield return (ItemCollectionViewModel)item;
                }
            }
        }
        
        private IEnumerable<ItemCollectionViewModel> EnumerateSelectedCollections()
        {
            return EnumerateAllCollections().Where(c => c.IsSelected);
        }

        private IEnumerable<ItemCollectionsGroupViewModel> EnumerateGroups()
        {
            return mItems.OfType<ItemCollectionsGroupViewModel>();
        }

        /// <summary>
        /// Enumerates all elements, including those inside groups
        /// </summary>
        private IEnumerable<ItemCollectionsItemViewModelBase> EnumerateElements()
        {
            foreach (var item in mItems)
            {
                yield return item;

                if (item is ItemCollectionsGroupViewModel group)
                {
                    foreach (ItemCollectionViewModel collection in group.Items) yield return collection;
                }
            }
        }

        private IEnumerable<ItemCollectionsItemViewModelBase>EnumerateSelectedElements()
        {
            // Includes selected groups as well as selected collections at either level.
            return EnumerateElements().Where(e => e.IsSelected);
        }

        private IEnumerable<ItemCollectionsGroupViewModel> EnumerateSelectedGroups()
        {
            return EnumerateGroups().Where(c => c.IsSelected);
        }

        /// <summary>
        /// Only changes view-model flags; the shared model selection is left untouched.
        /// </summary>
        private void DeselectAllCollections()
        {
            foreach (var collection in EnumerateAllCollections())
            {
                collection.IsSelected = false;
            }
        }

        /// <summary>
        /// Empty only when both containers hold no entities; a lone empty group still counts as
        /// content.
        /// </summary>
        private void EnterEmptyStateIfNecessary()
        {
            if (ItemCollectionsContainer.EntitiesCount == 0 && ItemsCollectionGroupsContainer.EntitiesCount == 0)
            {
                FeatureState = FeatureUIState.Empty;
            }
        }

        /// <summary>
        /// Sets Active from whatever the current state is; the setter does nothing if the state is
        /// already Active.
        /// </summary>
        private void ExitEmptyStateIfNecessary()
        {
            FeatureState = FeatureUIState.Active;
        }

        #endregion

        #region Event Handlers

        private void OnAppFullyInitializedMessageHandler()
        {
            // Unregisters itself first, so the setup below runs at most once even if the message
            // is sent again.
            MessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler);

            if (ItemCollectionsManager.SupportsCollections)
            {
                ItemCollectionsContainer.EntitiesAdded += OnItemCollectionsContainerEntitiesAddedEventHandler;
                ItemCollectionsContainer.EntitiesRemoved += OnItemCollectionsContainerEntitiesRemovedEventHandler;
                ItemsCollectionGroupsContainer.EntitiesAdded += OnItemsCollectionGroupsContainerEntitiesAddedEventHandler;
                ItemsCollectionGroupsContainer.EntitiesRemoved += OnItemsCollectionGroupsContainerEntitiesRemovedEventHandler;

                MessageBus.RegisterEventHandler<ItemsCollectionAddedToGroup>(OnItemsCollectionAddedToGroupEventHandler);
                MessageBus.RegisterEventHandler<ItemsCollectionRemovedFromGroup>(OnItemsCollectionRemovedFromGroupEventHandler);
                MessageBus.RegisterEventHandler<ItemsCollectionsAndGroupsLoadingFinished>(OnItemsCollectionsAndGroupsLoadingFinishedEventHandler, EventRegistrationOptions.None);

                // Stays true until the loading-finished event is handled; the list is filled only
                // then.
                IsLoading = true;
            }
            else
            {
                // Without collection support no container events are subscribed, so the panel
                // stays on the sample entries.
                FeatureState = FeatureUIState.Disabled;
            }
        }

        private void OnAppShuttingDownMessageHandler()
        {
            try
            {
                // Without an active workspace there is nowhere to store the selection and nothing
                // is saved.
                if (SettingsManager.ActiveWorkspace != null)
                {
                    var ids = CollectionsSelection.Items.Select(i => i.ID);
                    var provider = SettingsManager.ActiveWorkspace.SettingsProvider;
                    provider.SetLongValues(SelectedCollectionIDsSettingKey, ids, ';');
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while processing AppShuttingDownMessage");
            }
        }

        /// <summary>
        /// Copies the view-model flags into the shared selection only when the whole gesture is
        /// over, not on each intermediate click.
        /// </summary>
        private void OnAtomicSelectionEndedEventHandler(object sender, SingleValueEventArgs<object> e)
        {
            mSelectionGuard.GuardAndActivate(action: () => 
            { 
                CollectionsSelection.SetSelection(EnumerateAllCollections().Where(i => i.IsSelected)
                                                                            .Select(i => i.Collection)
                                                                            .ToArray()); 
            });
        }

        private void OnItemsCollectionAddedToGroupEventHandler(ItemsCollectionAddedToGroup evnt)
        {
            // Bus events are handed to the dispatcher because mItems and the bound view must be
            // changed on the UI thread.
            Dispatcher.QueueWorkAsync(delegate
            {
                RemoveRootCollection(evnt.ItemsCollection, false);
            });
        }

        private void OnItemsCollectionRemovedFromGroupEventHandler(ItemsCollectionRemovedFromGroup evnt)
        {
            // Read before queuing; the immutable array is replaced as a whole, so reading it off
            // the UI thread sees either the deletion set or the empty array. Both a directly
            // deleted collection and one inside a deleted group are matched.
            bool isRemovedBecauseOfDeletion = mElementsToRemoveViewModels.OfType<ItemCollectionViewModel>().Any(vm => ReferenceEquals(vm.Collection, evnt.ItemsCollection))
                || mElementsToRemoveViewModels.OfType<ItemCollectionsGroupViewModel>().Any(gvm => gvm.ItemsInternal.OfType<ItemCollectionViewModel>().Any(vm => ReferenceEquals(vm.Collection, evnt.ItemsCollection)));
            if (isRemovedBecauseOfDeletion) return;
            
            Dispatcher.QueueWorkAsync(delegate
            {
                // Skips collections that already have a root entry, so a repeated event cannot
                // create a duplicate.
                if (!EnumerateRootCollections().Any(vm => ReferenceEquals(vm.Collection, evnt.ItemsCollection)))
                {
                    AddRootCollection(evnt.ItemsCollection);
                }
            });
        }

        private void OnItemsCollectionsAndGroupsLoadingFinishedEventHandler(ItemsCollectionsAndGroupsLoadingFinished evnt)
        {
            Dispatcher.QueueWorkAsync(delegate
            {
                LoadEntitiesFromContainerOnInitialDataLoad();

                // Runs right after the synchronous part of the load; see
                // LoadEntitiesFromContainerOnInitialDataLoad.
                IsLoading = false;

                EnterEmptyStateIfNecessary();
            });
        }

        private void OnElementContextMenuViewModelPropertyChangingEventHandler(object sender, PropertyChangingEventArgs e)
        {
            // IsContextMenuOpened still false while it is changing means the menu is about to
            // open, so the context is built from the state just before it shows.
            if (e.PropertyName == nameof(CommonContextMenuViewModel.IsContextMenuOpened) && ElementContextMenuViewModel.IsContextMenuOpened == false)
                ContextMenuContext = CreateContextMenuContext();
        }

        private void OnElementContextMenuViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // After the change, false means the menu has just closed, so the snapshot is dropped.
            if (e.PropertyName==nameof(CommonContextMenuViewModel.IsContextMenuOpened) && ElementContextMenuViewModel.IsContextMenuOpened == false)
                ContextMenuContext = null;
        }

        /// <summary>
        /// Rebuilds the view-model flags from the shared selection: clear all, select each match,
        /// and expand the group of a nested match. Collections with no view model are skipped. The
        /// panel is asked to activate only when something is selected.
        /// </summary>
        private void OnCollectionSelectionChangedEventHandler(object sender, OldNewValueEventArgs<IEnumerable<IItemsCollection>> e)
        {
            mSelectionGuard.GuardAndActivate(action: () => 
            {
                DeselectAllCollections();

                if (e.NewValue.Any())
                {
                    foreach (var collection in e.NewValue)
                    {
                        var vm = EnumerateAllCollections().FirstOrDefault(s => ReferenceEquals(s.Collection, collection));
                        if (vm != null)
                        {
                            vm.IsSelected = true;
                            if (vm.Group != null)
                                vm.Group.IsCollapsed = false;
                        }
                    }
                    MessageMediator.SendMessage("ActivateCollectionsPanel");
                }
            });
        }

        private void OnItemCollectionsContainerEntitiesAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IItemsCollection>> e)
        {
            Dispatcher.QueueWorkAsync(() =>
            {
                // Placeholders are matched by ordinal, case-sensitive name equality. Example: a
                // placeholder named "Textiles" is removed as soon as the added batch holds a
                // collection named "Textiles"; a batch with "textiles" leaves it in place.
                if (mAddNewElementsViewModels.Any())
                {
                    // ToArray lets the loop remove placeholders from the list it is reading.
                    foreach (var vm in mAddNewElementsViewModels.OfType<AddNewCollectionViewModel>().ToArray())
                    {
                        var collection = e.Value.FirstOrDefault(c => String.Equals(c.Name, vm.Name));
                        if (collection != null)
                        {
                            mAddNewElementsViewModels.Remove(vm);
                            if (vm.GroupViewModel == null)
                            {
                                mItems.Remove(vm);
                            }
                            else
                            {
                                vm.GroupViewModel.RemoveCollection(vm);
                            }
                            vm.Dispose();
                        }
                    }
                }

                // Any added collection means the panel is no longer empty, which also clears the
                // sample entries.
                ExitEmptyStateIfNecessary();

                // Real entries are added after the placeholders are gone; grouped collections are
                // filtered out by AddRootCollections.
                AddRootCollections(e.Value);
            });
        }

        private void OnItemsCollectionGroupsContainerEntitiesAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IItemsCollectionGroup>> e)
        {
            Dispatcher.QueueWorkAsync(() =>
            {
                if (mAddNewElementsViewModels.Any())
                {
                    foreach(var vm in mAddNewElementsViewModels.OfType<AddNewCollectionGroupViewModel>().ToArray())
                    {
                        var group = e.Value.FirstOrDefault(c => String.Equals(c.Name, vm.Name));
                        if (group != null)
                        {
                            mAddNewElementsViewModels.Remove(vm);
                            mItems.Remove(vm);
                            vm.Dispose();
                        }
                    }
                }

                // Same order as for collections: drop matching placeholders, leave the empty
                // state, then add the groups.
                ExitEmptyStateIfNecessary();

                AddGroups(e.Value);
            });
        }

        private void OnItemCollectionsContainerEntitiesRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IItemsCollection>> e)
        {
            Dispatcher.QueueWorkAsync(delegate
            {
                RemoveRootCollections(e.Value);
                // Also removes from the selection the collections that had no root entry, such as
                // ones inside groups.
                CollectionsSelection.RemoveRange(e.Value);

                EnterEmptyStateIfNecessary();
            });
        }

        private void OnItemsCollectionGroupsContainerEntitiesRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IItemsCollectionGroup>> e)
        {
            Dispatcher.QueueWorkAsync(delegate
            {
                RemoveGroups(e.Value);

                // Removing the last group may bring the panel back to the empty state with its
                // sample entries.
                EnterEmptyStateIfNecessary();
            });
        }
        #endregion
    }
}
