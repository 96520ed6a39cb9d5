/*
 * Drives the tag management panel for a set of items. It builds a tag tree, a create-tag view
 * model and a search view model, gives the tree and the create-tag view model one shared service
 * bundle, then routes the children's events into tagging calls, mode switches and close requests.
 * Initialize must run after construction to fill the item list that the tree and the create-tag
 * view model read. Ticking or unticking a tag node tags or untags every item through the
 * application service, and the node's state is reverted if that call fails. Escape closes one
 * layer at a time, ending with a close request for the panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.ViewModels;
using Connecter.Composition;
using sybelio;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    [ExportViewModel("ItemTagsManagementComponentViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemTagsManagementComponentViewModel : CloseRequestViewModelBase, IItemTagsManagementComponentViewModel
    {
        #region Constants

        /// <summary>
        /// Shown in normal mode; EnterCreateNewTagMode and ExitCreateNewTagMode switch Title
        /// between this and the create-tag title.
        /// </summary>
        private const string NormalModeTitle = "TAGS";
        private const string CreateTagModeTitle = "CREATE TAG";

        #endregion

        #region Public Properties

        public string Title
        {
            get { return mTitle; }
            set
            {
                if(string.Equals(mTitle, value)) return;
                mTitle = value;
                OnPropertyChanged("Title");
            }
        }

        public bool IsInCreateNewTagMode
        {
            get { return mIsInCreateNewTagMode; }
            set
            {
                if(mIsInCreateNewTagMode == value) return;
                mIsInCreateNewTagMode = value;
                OnPropertyChanged("IsInCreateNewTagMode");
            }
        }

        public bool IsAddNewTagButtonVisible
        {
            get { return mIsAddNewTagButtonVisible; }
            set
            {
                if(mIsAddNewTagButtonVisible == value) return;
                mIsAddNewTagButtonVisible = value;
                OnPropertyChanged("IsAddNewTagButtonVisible");
            }
        }

        public string EnterCreateNewTagButtonCaption
        {
            get { return mEnterCreateNewTagButtonCaption; }
            set
            {
                if(string.Equals(mEnterCreateNewTagButtonCaption, value)) return;
                mEnterCreateNewTagButtonCaption = value;
                OnPropertyChanged("EnterCreateNewTagButtonCaption");
            }
        }

        public TagsTreeViewModel TagsTreeViewModel { get; private set; }

        public CreateNewTagViewModel CreateNewTagViewModel { get; private set; }

        public ItemTagsManagementComponentSearchViewModel SearchViewModel { get; private set; }

        #endregion

        #region Commands

        public ICommand EnterCreateNewTagCommand
        {
            get { return mEnterCreateNewTagCommand; }
        }

        private void EnterCreateNewTagCommandAction()
        {
            EnterCreateNewTagMode();
        }

        public ICommand OnEscapeKeyPressedCommand
        {
            get { return mOnEscapeKeyPressedCommand; }
        }

        private void OnEscapeKeyPressedAction()
        {
            // Escape closes the innermost open layer. A context menu in the main tree goes first.
            // In create-tag mode, a menu in that view's own tree comes next, and failing that the
            // creation itself is cancelled. Otherwise the search text is cleared, and only when
            // the box is already empty is the panel asked to close. Example: with "red" typed and
            // no menus open, the first Escape clears the text and the second requests closing.
            var contextMenuClosed = TagsTreeViewModel.CloseOpenedContextMenus();
            if(!contextMenuClosed)
            {
                if(IsInCreateNewTagMode)
                {
                    contextMenuClosed = CreateNewTagViewModel.TagsTreeViewModel.CloseOpenedContextMenus();
                    if(!contextMenuClosed) CreateNewTagViewModel.CancelCreateNewTag();
                }
                else
                {
                    if(!SearchViewModel.SearchString.IsNullOrEmpty())
                    {
                        SearchViewModel.ClearSearchString();
                    }
                    else
                    {
                        RaiseCloseRequest();
                    }
                }
            }
        }

        #endregion

        #region Requests

        public IViewModelRequest FocusSearchBoxRequest
        {
            get { return mFocusSearchBoxRequest; }
        }

        #endregion

        #region Construction

        [ImportingConstructor]
        public ItemTagsManagementComponentViewModel(ITagsManager tagsManager,
                                                    IRootTagsContainer rootTagsContainer,
                                                    IItemsTaggingApplicationService itemsTaggingApplicationService,
                                                    IDispatcherService dispatcher,
                                                    ICurrentStateService currentStateService,
                                                    ITreeAdapter<ITag> wrappedObjectTreeAdapter,
                                                    IMessageDialog messageDialog,
                                                    IPermissionsManager permissionsManager,
                                                    IIconsProvider iconsProvider,
                                                    ITagsApplicationService tagsApplicationService)
        {
            // One bundle is shared by the tree and the create-tag view model built below, and this
            // class reads the tagging service and tag selection from it too.
            mServices = new ItemsManagemenetComponentServices(tagsManager, rootTagsContainer, dispatcher, currentStateService, wrappedObjectTreeAdapter, messageDialog, permissionsManager, iconsProvider, tagsApplicationService, itemsTaggingApplicationService);
            mFocusSearchBoxRequest = new ViewModelRequest(this);
            mTitle = NormalModeTitle;
            // Empty until Initialize; the same list instance is passed to CreateNewTagViewModel,
            // so items added later are visible to it.
            mItems = new List<IBaseItem>();

            TagsTreeViewModel = new TagsTreeViewModel(mServices);
            CreateNewTagViewModel = new CreateNewTagViewModel(mServices, mItems, rootTagsContainer);
            // The search view model writes its results into this same tree by replacing its first
            // level of tags.
            SearchViewModel = new ItemTagsManagementComponentSearchViewModel(TagsTreeViewModel, rootTagsContainer);
            mEnterCreateNewTagCommand = new DelegateCommand(EnterCreateNewTagCommandAction);
            mOnEscapeKeyPressedCommand = new DelegateCommand(OnEscapeKeyPressedAction);

            // These subscriptions link the children: search results and search exit refresh the
            // tree, node changes drive tagging, selection and focus, and leaving create-tag mode
            // restores the normal title.
            SearchViewModel.SearchFinished += OnSearchViewModelSearchFinishedEventHandler;
            SearchViewModel.SearchModeExited += OnSearchViewModelSearchModeExitedEventHandler;
            TagsTreeViewModel.TagDeleted += OnTagsTreeViewModelTagDeletedEventHandler;
            TagsTreeViewModel.NodePropertyChanged += OnTagsTreeNodePropertyChangedEventHandler;
            TagsTreeViewModel.TagItemsChanged += OnTagsTreeViewModelTagItemsChangedEventHandler;
            CreateNewTagViewModel.CreateNewTagExited += OnCreateNewTagViewModelCreateNewTagExitedEventHandler;
        }

        public void Initialize(IEnumerable<IBaseItem> items)
        {
            // Items are appended to the existing list instead of replacing it, because
            // CreateNewTagViewModel already holds this instance.
            mItems.AddRange(items);
            // More than one item shows a count per tag, while one or zero items show a checkbox.
            // For example, 3 items give Number and 1 item gives Checkbox.
            mItemsCountDisplayMode = mItems.Count > 1 ? ItemsCountDisplayMode.Number : ItemsCountDisplayMode.Checkbox;
            TagsTreeViewModel.ShowTagsForItems(mItems, mItemsCountDisplayMode);
        }

        #endregion

        #region Public Methods

        public void OnClosingWindow()
        {
            // Cancels tag additions still pending in both the main tree and the create-tag view's
            // tree.
            TagsTreeViewModel.CancelAllAddNewTagOperations();
            CreateNewTagViewModel.TagsTreeViewModel.CancelAllAddNewTagOperations();
        }

        public void OnKeyDown(Key key, ModifierKeys activeModifiers)
        {
            // Ctrl+Enter with text in the search box switches to creating a tag from that text;
            // plain Enter or an empty box does nothing here.
            if(key == Key.Return && activeModifiers == ModifierKeys.Control && SearchViewModel.HasSearchString)
            {
                EnterCreateNewTagMode();
            }
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Shared by AddSelectedItemsToTag and RemoveSelectedItemsFromTag, so both tagging
        /// directions go through the same guard.
        /// </summary>
        private readonly EventCascadeGuard mTaggedStateChangeGuard = new EventCascadeGuard();

        #pragma warning disable 4014

        public void AddSelectedItemsToTag(TagTreeNodeViewModel nodevm)
        {
            mTaggedStateChangeGuard.GuardAndActivate(
                async () => {
                    if(mItems.Any())
                    {
                        // The node shows as tagged before the service answers; a failed result or
                        // an exception below sets it back to None.
                        nodevm.TrySetTaggedStateInternal(SelectionTaggedState.All);
                        try
                        {
                            var opResult = await mServices.ItemsTaggingApplicationService.TagItemsAsync(mItems, nodevm.WrappedObject);
                            if(opResult.HasFailed) nodevm.TrySetTaggedStateInternal(SelectionTaggedState.None);
                        }
                        catch(Exception)
                        {
                            nodevm.TrySetTaggedStateInternal(SelectionTaggedState.None);
                        }
                    }
                });
        }

        /// <summary>
        /// Mirrors AddSelectedItemsToTag without the up-front state change: the TaggedState handler
        /// calls this only when the node's state is already other than All. A failed or throwing
        /// untag sets it back to All, and with no items nothing happens.
        /// </summary>
        public void RemoveSelectedItemsFromTag(TagTreeNodeViewModel nodevm)
        {
            mTaggedStateChangeGuard.GuardAndActivate(
                async () => {
                    if(mItems.Any())
                    {
                        try
                        {
                            var opResult = await mServices.ItemsTaggingApplicationService.UntagItemsAsync(mItems, nodevm.WrappedObject);
                            if(opResult.HasFailed) nodevm.TrySetTaggedStateInternal(SelectionTaggedState.All);
                        }
                        catch(Exception)
                        {
                            nodevm.TrySetTaggedStateInternal(SelectionTaggedState.All);
                        }
                    }
                });
        }

        #pragma warning restore 4014

        private void EnterCreateNewTagMode()
        {
            // Stops a second Ctrl+Enter or button press from restarting the create-tag view while
            // it is open.
            if(IsInCreateNewTagMode) return;

            Title = CreateTagModeTitle;
            IsInCreateNewTagMode = true;
            // The current search text seeds the new tag, matching the caption built in
            // RefreshAddNewButtonInfo.
            CreateNewTagViewModel.EnterCreateNewTagMode(SearchViewModel.SearchString);
        }

        private void ExitCreateNewTagMode(CreateNewTagStatus status)
        {
            // Only a successful creation clears the search and reloads the tags for the items so
            // the new tag appears; a cancelled creation keeps the search text and its results.
            if(status == CreateNewTagStatus.Success)
            {
                SearchViewModel.ClearSearchString();
                TagsTreeViewModel.ShowTagsForItems(mItems, mItemsCountDisplayMode);
            }

            Title = NormalModeTitle;
            IsInCreateNewTagMode = false;
        }

        private void TryFocusSearchBox()
        {
            // Focus returns to the search box only when no context menu is open and no node is
            // being edited, so it is not pulled away from either.
            var canFocus = !TagsTreeViewModel.HasOpenedContextMenus && !TagsTreeViewModel.HasViewModelsInEditMode;
            if(canFocus) mFocusSearchBoxRequest.Raise();
        }

        private void RefreshAddNewButtonInfo()
        {
            // Example: the text "red" shows the button captioned CREATE A NEW "red" TAG, while
            // empty text hides the button and clears the caption.
            if(SearchViewModel.SearchString.IsNullOrEmpty())
            {
                IsAddNewTagButtonVisible = false;
                EnterCreateNewTagButtonCaption = string.Empty;
            }
            else
            {
                IsAddNewTagButtonVisible = true;
                EnterCreateNewTagButtonCaption = string.Format("CREATE A NEW \"{0}\" TAG", SearchViewModel.SearchString);
            }
        }

        private void RefreshSelectedItemsInfo()
        {
            TagsTreeViewModel.RefreshItemsInfo(mItems, mItemsCountDisplayMode);
        }

        private void OnSearchViewModelSearchFinishedEventHandler(object sender, EventArgs e)
        {
            // Runs after each published search result, once the tree holds the new nodes, so the
            // item info is applied to those nodes.
            RefreshAddNewButtonInfo();
            RefreshSelectedItemsInfo();
        }

        private void OnSearchViewModelSearchModeExitedEventHandler(object sender, EventArgs e)
        {
            RefreshAddNewButtonInfo();
            // Leaving search mode replaces the search results with the normal tree for the items.
            TagsTreeViewModel.ShowTagsForItems(mItems, mItemsCountDisplayMode);
        }

        private void OnTagsTreeViewModelTagDeletedEventHandler(object sender, SingleValueEventArgs<ITag> e)
        {
            TryFocusSearchBox();
        }

        private void OnTagsTreeNodePropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var nameOfProperty = e.PropertyName;
            // Selecting a tag makes it the only selected tag and closes the panel. A TaggedState
            // change tags the items when the state is All and untags them for any other state.
            // Leaving edit mode sends focus back to the search box.
            switch(nameOfProperty)
            {
                case "IsSelected":
                    var tagNodevm = sender as TagTreeNodeViewModel;
                    if(tagNodevm != null)
                    {
                        mServices.TagsSelection.SetSelectedTags(new[] { tagNodevm.WrappedObject });
                        RaiseCloseRequest();
                    }
                    break;
                case "TaggedState":
                    var nodevm = sender as TagTreeNodeViewModel;
                    if(nodevm != null)
                    {
                        // Example: unticking a node whose items were all tagged gives a state
                        // other than All, so the items are untagged.
                        if(nodevm.TaggedStateInternal == SelectionTaggedState.All) AddSelectedItemsToTag(nodevm);
                        else RemoveSelectedItemsFromTag(nodevm);
                    }
                    break;
                case "IsInEditMode":
                    var vm = sender as TagTreeNodeViewModelBase;
                    if(vm != null && !vm.IsInEditMode) TryFocusSearchBox();
                    break;
            }
        }

        private void OnTagsTreeViewModelTagItemsChangedEventHandler(object sender, SingleValueEventArgs<TagItemsChange> e)
        {
            RefreshSelectedItemsInfo();
        }

        private void OnCreateNewTagViewModelCreateNewTagExitedEventHandler(object sender, SingleValueEventArgs<CreateNewTagStatus> e)
        {
            ExitCreateNewTagMode(e.Value);
        }

        protected override void OnDispose()
        {
            // Handlers are removed before the children are disposed, so the SearchModeExited that
            // disposing SearchViewModel can raise no longer reaches this object.
            SearchViewModel.SearchFinished -= OnSearchViewModelSearchFinishedEventHandler;
            SearchViewModel.SearchModeExited -= OnSearchViewModelSearchModeExitedEventHandler;
            TagsTreeViewModel.TagItemsChanged -= OnTagsTreeViewModelTagItemsChangedEventHandler;
            TagsTreeViewModel.NodePropertyChanged -= OnTagsTreeNodePropertyChangedEventHandler;
            CreateNewTagViewModel.CreateNewTagExited -= OnCreateNewTagViewModelCreateNewTagExitedEventHandler;

            SearchViewModel.Dispose();
            TagsTreeViewModel.Dispose();
            CreateNewTagViewModel.Dispose();

            base.OnDispose();
        }

        #endregion

        #region Data Members

        private readonly ItemsManagemenetComponentServices mServices;
        /// <summary>
        /// Items being tagged; filled by Initialize and shared with CreateNewTagViewModel.
        /// </summary>
        private readonly List<IBaseItem> mItems;

        /// <summary>
        /// Chosen in Initialize from the item count and reused for every later tree refresh.
        /// </summary>
        private ItemsCountDisplayMode mItemsCountDisplayMode;
        private string mTitle;
        private bool mIsInCreateNewTagMode;
        private bool mIsAddNewTagButtonVisible;
        private string mEnterCreateNewTagButtonCaption;

        private DelegateCommand mEnterCreateNewTagCommand;
        private DelegateCommand mOnEscapeKeyPressedCommand;
        private ViewModelRequest mFocusSearchBoxRequest;

        #endregion
    }
}
