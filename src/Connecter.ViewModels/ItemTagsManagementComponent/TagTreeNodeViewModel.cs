/*
 * Represents one tracked tag in the tag tree and exposes its name, icon, item count, tri-state
 * tagged state and search highlight to the view. The node subscribes to its tag: name changes and
 * item-list changes are posted to the UI dispatcher, item changes are forwarded to the owning
 * TagsTreeViewModel, and both subscriptions are removed in OnDispose. Children live in the
 * inherited mChildren list and are shown through a sorted ListCollectionView. Adding or removing a
 * real child also connects or disconnects it with this node and with the container tree, while
 * placeholder children for new tags are only added to and removed from the list. Renames run
 * asynchronously through the tags manager, so the displayed name changes only once the tag reports
 * its new Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.Services;
using Connecter.ViewModels;
using sybelio;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal class TagTreeNodeViewModel : TagTreeNodeViewModelBase, ITagTreeNodeViewModel
    {
        private readonly ViewModelRequest mFocusRequest;
        private readonly ViewModelRequest mBringIntoViewRequest;
        /// <summary>
        /// Cached count of the tag's items, filled by RefreshItemsCount from an external
        /// tag-to-items map rather than read from the tag.
        /// </summary>
        private int mItemsCount;
        private SelectionTaggedState mTaggedState;
        /// <summary>
        /// Range of the tag name to highlight for a search match, supplied by the factory at
        /// construction.
        /// </summary>
        private TextSelectionRange mTextSelection;

        internal TagsTreeViewModel TreeView
        {
            get
            {
                return this.mContainerTree as TagsTreeViewModel;
            }
        }

        internal ItemsManagemenetComponentServices Services
        {
            get
            {
                return this.TreeView.Services;
            }
        }

        public bool SupportsDrag
        {
            get
            {
                return false;
            }
        }

        public ITag Tag
        {
            get
            {
                return this.mWrappedObject;
            }
        }

        public Geometry IconGeometry
        {
            get
            {
                return Services.IconsProvider.ResolveDisplayData(this.Tag).IconGeometry;
            }
        }

        public SolidColorBrush IconBrush
        {
            get
            {
                return Services.IconsProvider.ResolveDisplayData(this.Tag).IconBrush;
            }
        }

        public IViewModelRequest FocusRequest
        {
            get
            {
                return mFocusRequest;
            }
        }

        public IViewModelRequest BringIntoViewRequest
        {
            get
            {
                return mBringIntoViewRequest;
            }
        }

        /// <summary>
        /// Reads straight from the tag. The setter trims the input and does nothing for empty text
        /// or a name equal to the current one. Otherwise the rename runs asynchronously, failures
        /// are shown in an error dialog, and the getter keeps returning the old name until the tag
        /// raises PropertyChanged for Name.
        /// </summary>
        public string Name
        {
            get
			{
                return mWrappedObject.Name;
            }
            set
            {
                var name = value.Trim();
                if (StringUtil.IsNullOrEmpty(name) || String.Equals(mWrappedObject.Name, name))
                {
                    return;
                }

                Services.TagsManager.RenameTagAsync(mWrappedObject, name)
                    .CaptureContext()
                    .OnError(ex =>
                    {
                        Services.MessageDialog.ShowError(ex, "Cloud not rename tag\nSomething went very wrong...");
                    });
            }
        }

        public override bool CanExpand
        {
            get
            {
                return this.HasChildren;
            }
        }

        public string ItemsCount
        {
            get
            {
                // Zero is shown as blank rather than "0", so a tag with no items displays no
                // count; for example, 12 items show "12".
                if (mItemsCount == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return mItemsCount.ToString();
                }
            }
        }

        public TagTreeNodeContextMenuViewModel ContextMenuViewModel { get; private set; }

        /// <summary>
        /// Bridges a nullable bool used by bindings to SelectionTaggedState. Writes go through
        /// TrySetTaggedStateInternal, so setting the current state raises no notification.
        /// </summary>
        public Nullable<bool> TaggedState
        {
            get
            {
                return this.mTaggedState.ToBoolean();
            }
            set
            {
                SelectionTaggedState selectionState = value.ToSelectionTaggedState();
                this.TrySetTaggedStateInternal(selectionState);
            }
        }

        internal SelectionTaggedState TaggedStateInternal
        {
            get
            {
                return mTaggedState;
            }
        }

        /// <summary>
        /// Returns true only when the state actually changed and TaggedState was raised, so callers
        /// can tell whether an update happened.
        /// </summary>
        internal bool TrySetTaggedStateInternal(SelectionTaggedState newState)
        {
            if (mTaggedState == newState)
                return false;

            mTaggedState = newState;
            this.OnPropertyChanged("TaggedState");

            return true;
        }

        public ICollectionView ChildrenCollectionView
        {
            get
            {
                return this.mChildrenCollectionView;
            }
        }

        /// <summary>
        /// A node being renamed cannot be selected; OnIsInEditModeChanged raises CanBeSelected so
        /// the view reads this value again.
        /// </summary>
        public override bool CanBeSelected
        {
            get
            {
                return !this.IsInEditMode;
            }
        }

        public TextSelectionRange TextSelection
        {
            get
            {
                return mTextSelection;
            }
            set
            {
                if (mTextSelection == value)
                    return;

                mTextSelection = value;
                OnPropertyChanged("TextSelection");
            }
        }

        /// <summary>
        /// Only this constructor accepts a parent node; the public ones create unparented nodes
        /// that the factory later attaches with AddChild. The tag's events are subscribed here and
        /// released only in OnDispose, so the tag holds a reference to this node until the node is
        /// disposed.
        /// </summary>
        private TagTreeNodeViewModel(TagsTreeViewModel container, TagTreeNodeViewModel parent, ITag tag)
            : base(container, parent, tag, container.Services.WrappedObjectTreeAdapter)
        {
            mWrappedObject.ItemsChanged += OnTagItemsChangedEventHandler;
            mWrappedObject.PropertyChanged += OnTagPropertyChangedEventHandler;

            this.mFocusRequest = new ViewModelRequest(this);
            this.mBringIntoViewRequest = new ViewModelRequest(this);

            ContextMenuViewModel = new TagTreeNodeContextMenuViewModel(this);

            Initiaize();
        }
        
        public TagTreeNodeViewModel(TagsTreeViewModel container, ITag tag) : this(container, null, tag)
        {
        }

        public TagTreeNodeViewModel(TagsTreeViewModel container, ITag tag, TextSelectionRange textSelection)
            : this(container, null, tag)
        {
            // Assigned to the field inside the constructor, so no TextSelection notification is
            // raised.
            mTextSelection = textSelection;
        }

        private void Initiaize()
        {
            this.mChildrenCollectionView = new ListCollectionView(this.mChildren);
            // Children are shown in the order given by the tree's comparer;
            // RefreshChildrenCollectionView re-applies it through Refresh.
            this.mChildrenCollectionView.CustomSort = TreeView.Comparer;

            // !!NOTE: Override initial value set by base constructor
            // To prevent infinite recursion on expanding tree view items...
            this.AreChildrenLoaded = true;
        }

        public bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }

        public void Expand()
        {
            this.IsExpanded = true;
        }

        public void SetParent(TagTreeNodeViewModel parent)
        {
            this.mParent = parent;
        }

        /// <summary>
        /// Attaches an existing node. A node already in the list is ignored, so the factory can
        /// call this repeatedly for the same pair. The child is added and reparented, then
        /// connected to the container tree and to this node.
        /// </summary>
        public void AddChild(TagTreeNodeViewModel child)
        {
            if (this.mChildren.Contains(child))
            {
                return;
            }

            this.mChildren.Add(child);
            child.SetParent(this);

            this.mContainerTree.ConnectMe(child);
            this.ConnectChildNode(child);
        }

        /// <summary>
        /// Looks this tag up in a map owned by the caller. A tag missing from the map yields an
        /// empty sequence, and a found set is returned as is, not copied.
        /// </summary>
        public IEnumerable<IBaseItem> GetItems(Dictionary<ITag, HashSet<IBaseItem>> tagItemsMap)
        {
            HashSet<IBaseItem> itemSet;

            if (tagItemsMap.TryGetValue(this.Tag, out itemSet))
                return itemSet;

            return Enumerable.Empty<IBaseItem>();

        }

        public void RefreshChildrenCollectionView()
        {
            mChildrenCollectionView.Refresh();
        }

        /// <summary>
        /// Example: if the map holds three items for this tag, ItemsCount becomes "3"; if the tag
        /// is absent, it becomes an empty string.
        /// </summary>
        public void RefreshItemsCount(Dictionary<ITag, HashSet<IBaseItem>> tagItemsMap)
        {
            var itemsSet = GetItems(tagItemsMap);

            mItemsCount = itemsSet.Count();
            OnPropertyChanged("ItemsCount");
        }

        /// <summary>
        /// Creates and attaches a new child for a tag. HasChildren is raised only when the list
        /// goes from empty to one entry, because later additions do not change it.
        /// </summary>
        public TagTreeNodeViewModel AddChild(ITag tag)
        {
            TagTreeNodeViewModel tagViewModel = new TagTreeNodeViewModel(TreeView, this, tag);
            mChildren.Add(tagViewModel);

            ConnectChildNode(tagViewModel);
            mContainerTree.ConnectMe(tagViewModel);
            if (mChildren.Count == 1)
            {
                OnPropertyChanged("HasChildren");
            }
            return tagViewModel;
        }

        /// <summary>
        /// Removes the child and disconnects it from this node and from the container tree.
        /// HasChildren is raised only when the last child is removed.
        /// </summary>
        public void RemoveChildTag(TagTreeNodeViewModel tagVM)
        {
            this.mChildren.Remove(tagVM);
            DisconnectChildNode(tagVM);
            mContainerTree.DisconnectMe(tagVM);
            if (this.mChildren.Count == 0)
            {
                OnPropertyChanged("HasChildren");
            }
        }

        /// <summary>
        /// Adds the placeholder to the child list only, without connecting it to this node or the
        /// container tree, and expands this node so the placeholder row is shown.
        /// </summary>
        public void EnterAddNewChildMode(NewTagPlaceholderTreeNodeViewModel child)
        {
            this.mChildren.Add(child);
            this.IsExpanded = true;
            OnPropertyChanged("HasChildren");
        }

        /// <summary>
        /// Removes the placeholder; HasChildren is raised only if no children remain.
        /// </summary>
        public void ExitAddNewChildMode(NewTagPlaceholderTreeNodeViewModel child)
        {
            this.mChildren.Remove(child);
            if (this.mChildren.Count == 0)
            {
                OnPropertyChanged("HasChildren");
            }
        }

        public override void EnsureVisible()
        {
            base.EnsureVisible();
            this.mBringIntoViewRequest.Raise();
        }

        protected override void OnIsInEditModeChanged()
        {
            this.OnPropertyChanged("CanBeSelected");
        }

        /// <summary>
        /// Changes to other tag properties are ignored. The node re-raises its own Name so bindings
        /// read the tag's new name.
        /// </summary>
        private void OnTagPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Tag.Name))
            {
                // Dispatch this on UI thread. Lazy approach.
                Services.Dispatcher.BeginInvoke(() =>
                {
                    // Update UI name
                    OnPropertyChanged(nameof(Name));
                });
            }
        }

        private void OnTagItemsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            Services.Dispatcher.BeginInvoke(() =>
            {
                // We use Dispatcher because TagItemsMap should be updated first before our handler
                TreeView.OnTagItemsChanged(this, e);
            });
        }

        /// <summary>
        /// Base disposal runs first. Then the tag subscriptions are dropped so the tag no longer
        /// references this node, and finally the context menu model is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            this.mWrappedObject.ItemsChanged -= OnTagItemsChangedEventHandler;
            this.mWrappedObject.PropertyChanged -= OnTagPropertyChangedEventHandler;

            ContextMenuViewModel.Dispose();
        }
    }
}
