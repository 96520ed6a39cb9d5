/*
 * Presents one tag of the model as a node in a WPF tag tree: it wraps the tag and, while being
 * constructed, builds a child node for each subtag, so creating a root node builds its whole
 * subtree. Model changes come in through two subscriptions. Property changes are looked up in a
 * static map and posted to the static DispatcherService at idle priority. Child-list changes are
 * queued on the container tree's dispatcher and become added or removed child nodes. User actions
 * go the other way through the container tree's permissions manager, dialogs and services; these
 * are rename, delete, the tag/untag checkbox and dropping files. Selection, view mode, sorting
 * comparer and first-level view all live on the containing TagsTreeViewModel, and disposal
 * detaches both subscriptions and clears the children.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    using sybelio.Collections;
    using sybelio.Diagnostics;
    using sybelio.Presentation.WPF.Commands;

    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Tags;
    using Connecter.Services;
    using Connecter.UI;
    using Connecter.ViewModels.Tags;

    using Tag = Model.BusinessObjects.ITag;

    public partial class TagTreeNodeViewModel : NavigatableTreeNodeViewModelBase<ITag>, ITagTreeNodeViewModel, ITagTreeNodeView
        {
            /// <summary>
            /// Static and shared by every node; each handler in the property map posts through it,
            /// so it must be assigned before any wrapped tag raises Name, DisplayData,
            /// ItemsCountInHierarchy or ShowFilesInSubtags changes.
            /// </summary>
            internal static IDispatcherService DispatcherService { get;  set; }

            /// <summary>
            /// Casts the base class's container; the constructors only accept a TagsTreeViewModel,
            /// so the cast holds for every node built here.
            /// </summary>
            protected TagsTreeViewModel ContainerTree => (TagsTreeViewModel) this.mContainerTree;

            private IItemsSelection ItemsSelection => this.ContainerTree.StateService.ItemsSelection;

            /// <summary>
            /// Backs ShowTagUntagCheckbox; written by RefreshShowTagUntagCheckbox and read by
            /// CanChangeTaggedState.
            /// </summary>
            private bool mShowTagUntagCheckbox;
            /// <summary>
            /// Starts true and is turned off only while the node is in edit mode.
            /// </summary>
            private bool mCanStartDrag = true;
            /// <summary>
            /// Raised for the view: the focus request on SelectAndFocus, the bring-into-view
            /// request on EnsureVisible and on every selection change.
            /// </summary>
            private readonly ViewModelRequest mFocusRequest;
            private readonly ViewModelRequest mBringIntoViewRequest;

            protected bool ShowTagUntagCheckbox
            {
                get { return this.mShowTagUntagCheckbox; }
                set
                {
                    // Returning early keeps ShowIcon and CanChangeTaggedState from being announced
                    // when nothing changed.
                    if (this.mShowTagUntagCheckbox == value)
                    {
                        return;
                    }

                    this.mShowTagUntagCheckbox = value;
                    // Both dependent properties are computed from this flag, so they are announced
                    // here rather than the flag itself.
                    this.OnPropertyChanged(nameof(this.ShowIcon));
                    this.OnPropertyChanged(nameof(this.CanChangeTaggedState));
                }
            }

            /// <summary>
            /// Children are shown highlighted when this node is highlighted, or when it is selected
            /// and its tag has ShowFilesInSubtags enabled; since each highlighted child passes the
            /// same value down, highlighting covers the whole subtree.
            /// </summary>
            protected bool AreChildrenHighlighted => this.IsHighlighted || (this.IsSelected && this.WrappedObject.ShowFilesInSubtags.IsEnabled);

            #region Constructors

            protected TagTreeNodeViewModel(TagsTreeViewModel containerTree, TagTreeNodeViewModel parentNode, Tag tag, ITreeAdapter<ITag> wrappedObjectTreeAdapter)
                : base(containerTree, parentNode, tag, wrappedObjectTreeAdapter)
            {
                this.mWrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
                // Subscribed first so the tag's name, icon, count and subtag-display changes are
                // followed for the node's whole life; OnDispose removes the handler.
                this.mWrappedObject.PropertyChanged += this.OnWrappedTagPropertyChangedEventHandler;

                this.mCompleteDropCommand = new DelegateCommand<DataObject>(this.CompleteDropAction, this.CanCompleteDrop);

                // Copied directly rather than through the Name setter, which would check rename
                // permission and start a rename on the model.
                this.mName = tag.Name;

                // Each child node's constructor calls LoadChildren again, so building this node
                // builds its complete subtree at once.
                this.LoadChildren();
                this.SyncDisplayDataWithTag();
                // Reads the container's StateService, so the container must have it ready before
                // any node is created.
                this.RefreshShowTagUntagCheckbox();

                this.mFocusRequest = new ViewModelRequest(this);
                this.mBringIntoViewRequest = new ViewModelRequest(this);
            }

            /// <summary>
            /// Creates a root node, one with no parent.
            /// </summary>
            internal TagTreeNodeViewModel(TagsTreeViewModel containerTree, Tag tag, ITreeAdapter<ITag> wrappedObjectTreeAdapter)
                : this(containerTree, null, tag, wrappedObjectTreeAdapter)
            {
            }

            #endregion Constructors

            #region Public and internal methods / commands

            /// <summary>
            /// Packs the whole current tag selection of the tree, not only this node, so dragging
            /// one of several selected tags carries all of them.
            /// </summary>
            public DataObject GetDataObject()
            {
                return DataObjectService.CreateDataObjectForTags(this.ContainerTree.TagsSelection.SelectedTags);
            }

            /// <summary>
            /// As async void it returns to the caller at the first await and reports every failure
            /// through the dialog rather than to the caller.
            /// </summary>
            public async void DeleteTag()
            {
                if (!this.ContainerTree.PermissionsManager.HasPermissionsFor(TagPermissions.DeleteTag))
                {
                    this.ContainerTree.MessageDialog.ShowError(
                        "You don't have permissions to perform this action",
                        "OK");

                    return;
                }

                // A nonzero ItemsCountInHierarchy selects the longer warning text; zero selects
                // the short question.
                var hasItems = this.mWrappedObject.ItemsCountInHierarchy > 0;
                var message = default(string);

                if (hasItems)
                {
                    message = "There are some files associated with this tag, \nif you delete it, they will be removed from it.\n\nDelete anyway?";
                }
                else
                {
                    message = "Delete tag?";
                }

                MessageDialogResult result = await this.ContainerTree.MessageDialog.ShowQuestionWithWarningAsync(message, "Yes", "No");
                // Any result other than Yes cancels the delete.
                if (result != MessageDialogResult.Yes)
                {
                    return;
                }

                // DeleteTagAsync catches its own failures and hands back the exception, or null on
                // success.
                Exception ex = await this.DeleteTagAsync();
                if (ex != null)
                {
                    this.ContainerTree.MessageDialog.ShowError(
                        ex,
                        "Could not delete the tag.\nSomething went very wrong ...");
                }
            }

            public void AddNewSubtag()
            {
                // Hands the new-subtag flow to the container tree, passing this node as the
                // intended parent.
                this.ContainerTree.BeginAddNewTag(this);
            }

            public void EnterRenameMode()
            {
                // Goes through the IsInEditMode setter, so without rename permission an error is
                // shown and the node stays out of edit mode.
                this.IsInEditMode = true;
            }

            #endregion Public and internal methods / commands

            #region Protected methods

            /// <summary>
            /// ShowIcon and CanChangeTaggedState both read the busy flag, so they are announced
            /// again whenever it changes.
            /// </summary>
            protected override void OnIsBusyChanged()
            {
                base.OnIsBusyChanged();
                this.OnPropertyChanged(nameof(this.ShowIcon));
                this.OnPropertyChanged(nameof(this.CanChangeTaggedState));
            }

            protected override void SelectAndFocus()
            {
                // Replaces the whole tag selection with this one tag before asking the view to
                // move focus to the node.
                this.ContainerTree.StateService.TagsSelection.SetSelectedTags(new[] { this.Tag });
                this.mFocusRequest.Raise();
            }

            public override void EnsureVisible()
            {
                base.EnsureVisible();
                // The base step runs first; then the view is asked to scroll this node into view.
                this.mBringIntoViewRequest.Raise();
            }

            #endregion Protected methods

            #region Internal methods

            internal virtual void LoadChildren()
            {
                // wraps all children tags (that get added to the mChildren collection)
                // to the the collection with retrieve the tags' VMs
                this.WrapChildTags(this.mWrappedObject);

                // The view is built after all children are wrapped, so its first sort covers all
                // of them.
                this.SetupChildrenCollectionView();

                // Set before subscribing, because ChildrenChanged work is ignored while this flag
                // is false.
                this.AreChildrenLoaded = true;
                this.SetupTagChildrenTracking();
            }

            internal async Task<Exception> DeleteTagAsync()
            {
                try
                {
                    // Busy, disabled and deleting states cover the whole subtree during the call,
                    // and the finally block restores them whether the delete succeeds or throws.
                    this.IsBusy = true;

                    // child functionality
                    this.SetIsInabled(false, includeChildren: true);
                    this.SetIsDeletingTag(true, includeChildren: true);

                    try
                    {
                        await this.ContainerTree.TagsApplicationService.DeleteTagAsync(this.mWrappedObject);

                        // The node is deselected only after the service has completed the delete.
                        this.IsSelected = false;

                        return null;
                    }
                    catch (Exception excetpion)
                    {
                        // The failure is logged here and also returned, so DeleteTag can show it
                        // to the user.
                        Log.Error(excetpion, "exception while trying to delete tag: " + this.mWrappedObject);
                        return excetpion;
                    }
                }
                finally
                {
                    this.IsBusy = false;
                    // Runs on every path, including the returns inside the inner try, so the
                    // subtree is re-enabled and no longer marked as deleting even after a failure.
                    this.SetIsInabled(true, true);
                    this.SetIsDeletingTag(false, includeChildren: true);
                }
            }

            /// <summary>
            /// Marks only this node busy; StartProcessing also disables the whole subtree.
            /// </summary>
            internal void StartLoading()
            {
                this.IsBusy = true;
            }

            internal void StopLoading()
            {
                this.IsBusy = false;
            }

            /// <summary>
            /// Pair with StopProcessing, which enables every descendant again whatever state each
            /// had before the call.
            /// </summary>
            internal void StartProcessing()
            {
                this.IsBusy = true;
                this.SetIsInabled(false, true);
            }

            internal void StopProcessing()
            {
                this.IsBusy = false;
                this.SetIsInabled(true, true);
            }

            internal void EnterAddNewChildMode(NewTagPlaceholderTreeNodeViewModel vm)
            {
                // The placeholder goes straight into mChildren, so the collection view over it
                // shows it among the real child nodes.
                this.mChildren.Add(vm);
                vm.EnsureVisible();

                // Raised unconditionally, since the placeholder may be this node's first child.
                this.OnPropertyChanged(nameof(this.HasChildren));
            }

            internal void EndAddNewTag(NewTagPlaceholderTreeNodeViewModel vm)
            {
                // EndAddNewTag and AddingNewTagFailed remove the placeholder in the same way.
                this.mChildren.Remove(vm);
                this.OnPropertyChanged(nameof(this.HasChildren));
            }

            internal void AddingNewTagFailed(NewTagPlaceholderTreeNodeViewModel vm)
            {
                this.mChildren.Remove(vm);
                this.OnPropertyChanged(nameof(this.HasChildren));
            }

            #endregion Internal methods

            #region Private methods

            #region Child Nodes

            private void WrapChildTags(ITag tag)
            {
                // get children nodes equivalents (all sorted)
                foreach (var subtag in tag.Elements().OrderBy(e => e.OrderingPriority))
                {
                    // Subtags are wrapped in ascending OrderingPriority; the order on screen is
                    // set separately by the collection view's comparer.
                    this.WrapTagIntoVMAndConnect(subtag);
                }
            }

            private void WrapTagIntoVMAndConnect(ITag tag)
            {
                // Captured before adding, so HasChildren is announced only when the count goes
                // from zero to one.
                var hasChildren = this.mChildren.Count > 0;

                // create the VM and insert it in our internal collection
                var childNode = new TagTreeNodeViewModel(this.ContainerTree, this, tag, this.mWrappedObjectTreeAdapter);
                this.mChildren.Add(childNode);

                // connect node's internal event handlers
                this.ConnectChildNode(childNode);

                // connect node with tree for handling global operations (like shit+ctrl = browse to file)
                this.mContainerTree.ConnectMe(childNode);

                if (!hasChildren)
                {
                    this.OnPropertyChanged(nameof(this.HasChildren));
                }

                // A new child takes on the current highlighting; e.g. it appears highlighted when
                // added under a selected tag that has ShowFilesInSubtags enabled.
                childNode.IsHighlighted = this.AreChildrenHighlighted;
            }

            private void RemoveTagVMAndDisconnect(ITag tag)
            {
                // Finds the child by tag equality; First throws InvalidOperationException if no
                // child wraps the tag.
                var childVM = this.mChildren.First(vm => vm.WrappedObject.Equals(tag));
                this.mChildren.Remove(childVM);

                // disonnect from tag's internal event handlers
                this.DisconnectChildNode(childVM);

                // disconnect from tree for handling global operations (like shit+ctrl = browse to file)
                this.mContainerTree.DisconnectMe(childVM);

                // HasChildren is announced only when the last child is removed.
                if (this.mChildren.Count == 0)
                {
                    this.OnPropertyChanged(nameof(this.HasChildren));
                }
            }

            #endregion Child Nodes

            #region TagChanges Tracking

            private void SetupTagChildrenTracking()
            {
                var childrenTags = this.mWrappedObjectTreeAdapter.Children(this.mWrappedObject);
                // Subscribes to this tag's own child list only; every child node subscribes to its
                // own tag in its own constructor.
                this.mWrappedObject.ChildrenChanged += this.OnWrappedTagChildrenChangedEventHandler;
            }

            #endregion TagChanges Tracking

            #region Synchronization With Model

            private void SyncNameWithTag()
            {
                // Writes mName directly, not through the Name setter, so syncing from the model
                // never checks permissions or starts another rename.
                if (this.mName == this.WrappedObject.Name)
                {
                    return;
                }

                this.mName = this.WrappedObject.Name;
                this.OnPropertyChanged(nameof(this.Name));
            }

            internal void SyncDisplayDataWithTag()
            {
                // Icon brush and geometry come from the container's icon provider; each setter
                // ignores a value equal to the current one.
                var displayDataResult = this.ContainerTree.TagIconsProvider.ResolveDisplayData(Tag);
                this.IconBrush = displayDataResult.IconBrush;
                this.IconGeometry = displayDataResult.IconGeometry;
            }

            #endregion Synchronization With Model

            #region Styling VM

            private void SetIsDeletingTag(bool value, bool includeChildren)
            {
                this.IsDeletingTag = value;

                if (includeChildren)
                {
                    // Recurses over Children, so every descendant gets the same value.
                    foreach (TagTreeNodeViewModel t in this.Children)
                    {
                        t.SetIsDeletingTag(value, includeChildren);
                    }
                }
            }

            private void SetIsInabled(bool value, bool includeChildren)
            {
                this.IsEnabled = value;

                if (includeChildren)
                {
                    // Recurses like SetIsDeletingTag; enabling or disabling applies to the entire
                    // subtree.
                    foreach (TagTreeNodeViewModel t in this.Children)
                    {
                        t.SetIsInabled(value, includeChildren);
                    }
                }
            }

            #endregion Styling VM

            #region Refreshing

            internal void RefreshChildrenCollectionView()
            {
                // Re-sorts this node's children with the tree's comparer.
                this.mChildrenCollectionView.Refresh();
            }

            internal void RefershContainingCollectionViews()
            {
                // A node's position is kept by the view that contains it: the container's
                // first-level view for a root, the parent's children view otherwise.
                if (this.IsRoot)
                {
                    this.ContainerTree.RefreshFirstLevelView();
                }
                else
                {
                    ((TagTreeNodeViewModel)this.Parent)?.RefreshChildrenCollectionView();
                }
            }

            // why here and not in the extension class
            // => because we're keeping the tracking/knowledge for any status quering in here
            internal void RefreshShowTagUntagCheckbox()
            {
                // In Normal mode the checkbox is always hidden; in any other mode it shows only
                // while items are selected.
                if (this.ContainerTree.StateService.TagsTreeViewMode == TagsTreeViewMode.Normal)
                {
                    this.ShowTagUntagCheckbox = false;
                    return;
                }

                this.ShowTagUntagCheckbox = this.ContainerTree.StateService.ItemsSelection.HasSelectedItems;
            }

            private void PropagateIsHighLightedToChildren(bool value)
            {
                // Sets every descendant, not only direct children, to the same value.
                foreach (TagTreeNodeViewModel childTagVM in this.mChildren)
                {
                    childTagVM.IsHighlighted = value;
                    childTagVM.PropagateIsHighLightedToChildren(value);
                }
            }

            #endregion Refreshing

            #region Handler Methods

            // wrapped tag event handlers

            private void OnWrappedTagPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                var handler = default(Action<TagTreeNodeViewModel>);
                // Only the four property names registered in the static constructor have handlers;
                // all other names are ignored.
                if (msPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out handler))
                {
                    handler(this);
                }
            }

            private void OnWrappedTagChildrenChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Work is queued on the container tree's dispatcher instead of running inline, so
                // it runs later on that dispatcher's thread.
                this.ContainerTree.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A node disposed before the queued work runs has this flag cleared, so late
                    // notifications do nothing.
                    if (!this.AreChildrenLoaded)
                    {
                        return;
                    }

                    // Only Add and Remove are handled; any other collection action leaves the
                    // child nodes as they are.
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        foreach (ITag tag in e.NewItems)
                        {
                            // Skips tags that already have a child node, so a repeated Add for the
                            // same tag does not create a second node.
                            if (!this.mChildren.Any(c => c.WrappedObject.Equals(tag)))
                            {
                                // The container is told about the new tag before the child node is
                                // built and connected.
                                this.ContainerTree.TagAdded(this, tag);
                                this.WrapTagIntoVMAndConnect(tag);
                            }
                        }
                    }
                    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                    {
                        foreach (ITag tag in e.OldItems)
                        {
                            // Every removed tag must have a child node, or
                            // RemoveTagVMAndDisconnect throws.
                            this.RemoveTagVMAndDisconnect(tag);
                        }
                    }
                }));
            }

            // viewmodel event handlers

            protected override void OnIsSelectedChanged(bool newvalue)
            {
                // Selecting a tag with ShowFilesInSubtags enabled highlights all descendants;
                // deselecting clears them unless this node is itself highlighted.
                base.OnIsSelectedChanged(newvalue);
                this.PropagateIsHighLightedToChildren(this.AreChildrenHighlighted);
                this.mBringIntoViewRequest.Raise();
            }

            private void OnShowFilesInSubtagsChanged()
            {
                // Reached through the property map and the dispatcher when the tag's
                // ShowFilesInSubtags changes.
                this.PropagateIsHighLightedToChildren(this.AreChildrenHighlighted);
            }

            #endregion Handler Methods

            #region Utility

            protected override void SetupChildrenCollectionView()
            {
                // The container's comparer sorts only the view; mChildren keeps its insertion
                // order.
                this.mChildrenCollectionView = new ListCollectionView(this.mChildren);
                this.mChildrenCollectionView.CustomSort = this.ContainerTree.Comparer;
                this.OnPropertyChanged(nameof(this.ChildrenCollectionView));
            }

            protected override void OnDispose()
            {
                base.OnDispose();

                // wrapped object event handlers
                this.mWrappedObject.PropertyChanged -= this.OnWrappedTagPropertyChangedEventHandler;
                this.mWrappedObject.ChildrenChanged -= this.OnWrappedTagChildrenChangedEventHandler;

                this.mChildren.Clear();
                // Cleared so ChildrenChanged work already queued on the dispatcher returns without
                // touching the emptied list.
                this.AreChildrenLoaded = false;
            }

            #endregion Utility

            #endregion Private methods
        }

    // Partial Code for Viewmodel behavior
    public partial class TagTreeNodeViewModel
    {
        #region Properties

        #region General Properties

        public ITag Tag => this.mWrappedObject;

        public bool SupportsDrag => true;

        public ITagsTreeView TreeView => this.ContainerTree;

        public IViewModelRequest FocusRequest => this.mFocusRequest;

        public IViewModelRequest BringIntoViewRequest => this.mBringIntoViewRequest;

        /// <summary>
        /// True only when two or more tags are selected.
        /// </summary>
        public bool HasMultipleSelectedTags => this.ContainerTree.TagsSelection.SelectedTagsCount > 1;

        private SelectionTaggedState mTaggedState;
        private SolidColorBrush mIconBrush;
        private Geometry mIconGeometry;
        private bool mIsInEditMode;
        private bool mIsHighlighted;
        private bool mIsDeletingTag;
        private TextSelectionRange mTextSelection;
        /// <summary>
        /// The name the view shows; it can differ from the model's name while a rename is running
        /// or after it failed, until SyncNameWithTag runs.
        /// </summary>
        protected string mName;

        #endregion General Properties

        #region Editing Tag Properties

        public virtual string Name
        {
            get { return this.mName; }
            set
            {
                // Without rename permission the error is shown and the new value is dropped.
                if (!this.ContainerTree.PermissionsManager.HasPermissionsFor(TagPermissions.RenamTag))
                {
                    this.ContainerTree.MessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                    return;
                }

                // Whitespace is trimmed; e.g. "  Photos " becomes "Photos", and a value of only
                // spaces becomes empty and is ignored.
                var newName = value.Trim();
                // Compared with the model's name, not mName, so typing the model's current name
                // again does nothing.
                if (string.IsNullOrEmpty(newName) || string.Equals(this.mWrappedObject.Name, newName))
                {
                    return;
                }

                // Updated before the model call, so the node shows the new name while the rename
                // is running.
                this.mName = newName;

                // vm->model synchronization
                this.ContainerTree.TagsManager.RenameTagAsync(this.mWrappedObject, this.mName)
                .CaptureContext()
                .OnError(ex =>
                {
                    Log.Error(ex, "Error while renaming tag");
                    // Resets mName to the model's name, undoing the local change if the rename did
                    // not reach the model.
                    this.SyncNameWithTag();             // just in case in-vm synced locally the new name
                    this.ContainerTree.MessageDialog.ShowError(ex, "Cloud not rename tag\nSomething went very wrong...");
                });
            }
        }

        #endregion Editing Tag Properties

        #region Layout Properties

        /// <summary>
        /// Only a node with at least one child can expand.
        /// </summary>
        public override bool CanExpand => this.HasChildren;

        /// <summary>
        /// A nullable bool for a three-state checkbox; ToBoolean and ToSelectionTaggedState convert
        /// between it and SelectionTaggedState.
        /// </summary>
        public bool? TaggedState
        {
            get
            {
                return this.mTaggedState.ToBoolean();
            }

            set
            {
                SelectionTaggedState newState = value.ToSelectionTaggedState();
                // An unchanged state stops here, so the container is not asked to process it
                // again.
                if (!this.SetTaggedStateInternal(newState))
                {
                    return;
                }

                this.OnTaggedStateChanged(newState);
            }
        }

        /// <summary>
        /// Updates and announces the state without calling the container, so a caller that already
        /// knows the new state can set it without it going back to ProcessSelectionTaggedState;
        /// returns whether the value changed.
        /// </summary>
        internal bool SetTaggedStateInternal(SelectionTaggedState newState)
        {
            if (this.mTaggedState == newState)
            {
                return false;
            }

            this.mTaggedState = newState;
            this.OnPropertyChanged(nameof(this.TaggedState));
            return true;
        }

        private void OnTaggedStateChanged(SelectionTaggedState newState)
        {
            // delegate intent to the container tree
            this.ContainerTree.ProcessSelectionTaggedState(this, newState);
        }

        public SolidColorBrush IconBrush
        {
            get { return this.mIconBrush; }
            set
            {
                // Null-aware equality: null matches null, and a non-null current brush is compared
                // with Equals.
                if (this.mIconBrush != null ? this.mIconBrush.Equals(value) : value == null)
                {
                    return;
                }

                this.mIconBrush = value;
                this.OnPropertyChanged(nameof(this.IconBrush));
            }
        }

        public Geometry IconGeometry
        {
            get { return this.mIconGeometry; }
            set
            {
                // The same null-aware check as IconBrush.
                if (this.mIconGeometry != null ? this.mIconGeometry.Equals(value) : value == null)
                {
                    return;
                }

                this.mIconGeometry = value;
                this.OnPropertyChanged(nameof(this.IconGeometry));
            }
        }

        public bool CanChangeTaggedState
        {
            get
            {
                // True only while the node is not busy and the checkbox is shown.
                return !this.mIsBusy && this.mShowTagUntagCheckbox;
            }
        }

        /// <summary>
        /// Hierarchy count 0 gives an empty string. Own count 0, or own count equal to the
        /// hierarchy count (e.g. 5 and 5), gives "5". Hierarchy count 7 with own count 3 gives "7
        /// (3)".
        /// </summary>
        public string ItemsCount => this.mWrappedObject.ItemsCountInHierarchy == 0 ? string.Empty : this.mWrappedObject.ItemsCount == 0 || this.mWrappedObject.ItemsCount == this.mWrappedObject.ItemsCountInHierarchy ? this.mWrappedObject.ItemsCountInHierarchy.ToString() : string.Format("{0} ({1})", this.mWrappedObject.ItemsCountInHierarchy.ToString(), this.mWrappedObject.ItemsCount.ToString());

        #endregion Layout Properties

        #region Edit Mode Properties

        public bool IsInEditMode
        {
            get
            {
                return this.mIsInEditMode;
            }

            set
            {
                if (this.mIsInEditMode == value)
                {
                    return;
                }

                // Leaving edit mode is always allowed; entering needs CanEnterEditMode to pass.
                if (value && !this.CanEnterEditMode())
                {
                    return;
                }

                this.mIsInEditMode = value;
                this.OnPropertyChanged(nameof(this.IsInEditMode));
                this.OnIsInEditModeChanged();
            }
        }

        protected virtual void OnIsInEditModeChanged()
        {
            this.OnPropertyChanged(nameof(this.CanBeSelected));
            this.CanStartDrag = !this.IsInEditMode;
            // The container's flag takes this node's value, so any node leaving edit mode sets it
            // to false.
            this.ContainerTree.HasTreeNodesInEditMode = this.IsInEditMode;
        }

        protected virtual bool CanEnterEditMode()
        {
            // Without rename permission an error is shown and entry is refused.
            if (!this.ContainerTree.PermissionsManager.HasPermissionsFor(TagPermissions.RenamTag))
            {
                this.ContainerTree.MessageDialog.ShowError(
                    "You don't have permissions to perform this action",
                    "OK");

                return false;
            }
            return true;
        }

        /// <summary>
        /// A node being renamed cannot be selected.
        /// </summary>
        public override bool CanBeSelected => !this.IsInEditMode;

        #endregion Edit Mode Properties

        #region Highlighting Properties

        public bool IsHighlighted
        {
            get
            {
                return this.mIsHighlighted;
            }

            set
            {
                if (this.mIsHighlighted == value)
                {
                    return;
                }

                this.mIsHighlighted = value;
                this.OnPropertyChanged(nameof(this.IsHighlighted));
            }
        }

        #endregion Highlighting Properties

        #region Styling Properties

        public bool ShowIcon
        {
            get
            {
                // Not busy with the checkbox shown gives false, not busy without it gives true,
                // and busy always gives false, so the icon and the checkbox never both show.
                return !this.CanChangeTaggedState && !this.mIsBusy;
            }
        }

        #endregion StylingProperties

        #region Collection-Related

        /// <summary>
        /// Null until SetupChildrenCollectionView runs in LoadChildren.
        /// </summary>
        public System.ComponentModel.ICollectionView ChildrenCollectionView => this.mChildrenCollectionView;

        #endregion Collection-Related

        #region Concerns / Styling Properties

        /// <summary>
        /// Set across the whole subtree while DeleteTagAsync runs.
        /// </summary>
        public bool IsDeletingTag
        {
            get { return this.mIsDeletingTag; }
            set
            {
                if (this.mIsDeletingTag == value)
                {
                    return;
                }

                this.mIsDeletingTag = value;
                this.OnPropertyChanged(nameof(this.IsDeletingTag));
            }
        }

        public TextSelectionRange TextSelection
        {
            get { return this.mTextSelection; }
            set
            {
                // Compared with TextSelectionRange's == operator; an equal range raises nothing.
                if (this.mTextSelection == value)
                {
                    return;
                }

                this.mTextSelection = value;
                this.OnPropertyChanged(nameof(this.TextSelection));
            }
        }

        #endregion Concerns / Styling Properties

        #region Drag and Drop

        public bool CanStartDrag
        {
            get { return this.mCanStartDrag; }
            // The setter is protected; the node turns dragging off while in edit mode.
            protected set
            {
                if (this.mCanStartDrag == value)
                {
                    return;
                }

                this.mCanStartDrag = value;
                this.OnPropertyChanged(nameof(this.CanStartDrag));
            }
        }

        /// <summary>
        /// Built in the constructor from CompleteDropAction and CanCompleteDrop.
        /// </summary>
        public System.Windows.Input.ICommand CompleteDropCommand => this.mCompleteDropCommand;

        #endregion Drag and Drop

        #endregion Properties
    }

    // Partial code for Tag and TagStateService Events (image state etc)
    public partial class TagTreeNodeViewModel
    {
        #region Fields

        private DelegateCommand<DataObject> mCompleteDropCommand;
        /// <summary>
        /// Maps a tag property name to the static handler that queues the matching update; built
        /// once in the static constructor and shared by all nodes.
        /// </summary>
        private static ImmutableDictionary<string, Action<TagTreeNodeViewModel>> msPropertyChangeHanlerMap;
        /// <summary>
        /// SystemIdle places the queued updates behind other dispatcher work such as input and
        /// rendering.
        /// </summary>
        private static readonly System.Windows.Threading.DispatcherPriority msPriority = System.Windows.Threading.DispatcherPriority.SystemIdle;

        #endregion Fields

        #region Constructors

        static TagTreeNodeViewModel()
        {
            // Names come from ITag members, so the keys match the PropertyName values the tag
            // raises for those members.
            var builder =  ImmutableDictionary.CreateBuilder<string, Action<TagTreeNodeViewModel>>();

            builder.Add(nameof(ITag.Name),                    OnNameChanged);
            builder.Add(nameof(ITag.DisplayData),             OnDisplayDataChanged);
            builder.Add(nameof(ITag.ItemsCountInHierarchy),   OnItemsCountInHierarchyChanged);
            builder.Add(nameof(ITag.ShowFilesInSubtags),      OnShowFilesInSubfoldersChanged);

            msPropertyChangeHanlerMap = builder.ToImmutable();
        }

        protected virtual void CompleteDropAction(DataObject data)
        {
            // immediate vm update
            this.ContainerTree.ProcessSelectionTaggedState(this, SelectionTaggedState.All);
        }

        protected virtual bool CanCompleteDrop(DataObject data)
        {
            IDropList dropList;
            // Allows a drop only when the dropped file paths and the selected items match exactly;
            // e.g. selected a, b, c with dropped a, b, c gives true, while dropped a, b gives
            // false because 3 differs from 2.
            if (this.ContainerTree.DragDropDataObjectManager.TryGetDropList(data, out dropList))
            {
                // A set, so duplicate dropped paths count once; e.g. dropped a, a, b with selected
                // a, b passes both checks.
                var filesLookup = new HashSet<FilePath>(dropList.FilePaths);
                IReadOnlyList<IBaseItem> selectedItems = this.ItemsSelection.GetAllSelectedItems();

                if (selectedItems.Count != filesLookup.Count)
                {
                    return false;
                }

                return selectedItems.All(i => filesLookup.Contains(i.FilePath));
            }

            return false;
        }

        // Map Functions
        private static void OnNameChanged(TagTreeNodeViewModel vm)
        {
            // Every map handler queues its work through DispatcherService at msPriority, so model
            // notifications never update the node inline.
            DispatcherService.BeginInvoke(()=>
            {
                vm.SyncNameWithTag();
            }, msPriority);
        }

        private static void OnDisplayDataChanged(TagTreeNodeViewModel vm)
        {
            DispatcherService.BeginInvoke(()=>
            {
                vm.SyncDisplayDataWithTag();
            }, msPriority);
        }

        private static void OnItemsCountInHierarchyChanged(TagTreeNodeViewModel vm)
        {
            DispatcherService.BeginInvoke(()=>
            {
                vm.OnPropertyChanged(nameof(ItemsCount));
                // Besides announcing the new count text, the container is asked to refresh the
                // tagged state of the item selection.
                vm.ContainerTree.RefreshItemsSelectionTaggedState();
            }, msPriority);
        }

        private static void OnShowFilesInSubfoldersChanged(TagTreeNodeViewModel vm)
        {
            DispatcherService.BeginInvoke(()=>
            {
                vm.OnShowFilesInSubtagsChanged();
            }, msPriority);
        }

        #endregion Constructors

        public override string ToString()
        {
            // Returns a description naming the wrapped tag.
            return "treenodevm for tag: " + this.mWrappedObject.Name;
        }
    }
}
