/*
 * Represents a temporary, editable row in the tag tree where a name is typed for a tag to be
 * created under ParentTag. It wraps a dummy tag from the tags manager rather than a tracked tag,
 * starts in edit mode, and can neither expand nor be selected. Setting a non-blank Name while not
 * canceled marks the addition confirmed and hands the node to the container tree's
 * ConfirmAddNewTag. Any edit-mode change without a confirmation, or after CancelAddNewTag, hands
 * the node to RejectAddnewTag instead.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.ViewModels;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal class NewTagPlaceholderTreeNodeViewModel : TagTreeNodeViewModelBase, ITagTreeNodeViewModel
    {
        /// <summary>
        /// Set only by CancelAddNewTag. Once true, later name assignments no longer confirm, and
        /// any edit-mode change rejects the node.
        /// </summary>
        private bool mIsCanceled;
        /// <summary>
        /// Becomes true on the first accepted name and is checked on every edit-mode change to
        /// decide whether the node is rejected.
        /// </summary>
        private bool mHasConfirmedAddNewTag;
        private string mName;
        private readonly ViewModelRequest mFocusRequest;
        private readonly ViewModelRequest mBringIntoViewRequest;

        internal TagTreeNodeViewModel ParentTag { get; private set; }

        private TagsTreeViewModel ContainerTree
        {
            get
            {
                return (TagsTreeViewModel)this.mContainerTree;
            }
        }

        private ItemsManagemenetComponentServices Services
        {
            get
            {
                return ContainerTree.Services;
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
                // Resolved through the icon provider for the dummy tag on every read; nothing is
                // cached on the node.
                return this.Services.IconsProvider.ResolveDisplayData(this.Tag).IconGeometry;
            }
        }

        public SolidColorBrush IconBrush
        {
            get
            {
                return this.Services.IconsProvider.ResolveDisplayData(this.Tag).IconBrush;
            }
        }

        public string Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                // Empty or whitespace-only input is ignored, leaving the name as it was and
                // confirming nothing. Each accepted assignment while not canceled calls
                // ConfirmAddNewTag again.
                var name = value.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    mName = value;
                    if (!this.mIsCanceled)
                    {
                        mHasConfirmedAddNewTag = true;
                        ContainerTree.ConfirmAddNewTag(this);
                    }
                }
            }
        }

        public override bool CanExpand
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeSelected
        {
            get
            {
                return false;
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
        /// Passes no parent node and no tree adapter to the base, and records the parent tag only
        /// in ParentTag. Edit mode is set through the field rather than the property, so the
        /// edit-mode hook does not run during construction and the node cannot be rejected before
        /// any name is typed.
        /// </summary>
        public NewTagPlaceholderTreeNodeViewModel(TagsTreeViewModel container, TagTreeNodeViewModel parent)
            : base(container, null, container.Services.TagsManager.CreateDummyTag("New Tag", double.MaxValue), null)
        {
            // !!NOTE: Wrapped object tree adapter MUST BE NULL because tag for these placeholder nodes are not tracked tags
            this.mIsInEditMode = true;
            this.ParentTag = parent;
            this.mName = "New Tag";
            this.mFocusRequest = new ViewModelRequest(this);
            this.mBringIntoViewRequest = new ViewModelRequest(this);
        }

        public void CancelAddNewTag()
        {
            // The flag is set before edit mode is turned off so the resulting
            // OnIsInEditModeChanged call rejects the node. If the node is already out of edit
            // mode, the property does not change and no rejection call is made.
            mIsCanceled = true;
            this.IsInEditMode = false;
        }

        public override void EnsureVisible()
        {
            base.EnsureVisible();
            this.mBringIntoViewRequest.Raise();
        }

        public override string ToString()
        {
            return Name;
        }

        public bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }

        protected override void OnIsInEditModeChanged()
        {
            // If a name was accepted before edit mode changes, the node is left in place here. If
            // edit mode changes with no accepted name, or after a cancel, the node is passed back
            // for rejection.
            if (mIsCanceled || !mHasConfirmedAddNewTag)
            {
                ContainerTree.RejectAddnewTag(this);
            }
        }
    }
}
