/*
 * Shared base for tag tree rows, both real and placeholder, that adds edit mode with an override
 * hook, a flag controlling whether the tagged state may change, and a loading mode. StartLoading
 * and StopLoading switch IsEnabled, IsBusy and CanChangeTaggedState together. Disposal calls
 * StopLoading, so a node disposed while loading ends with all three at their idle values.
 */
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;
using sybelio.Collections;
using System.Windows;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
    internal abstract class TagTreeNodeViewModelBase : TreeNodeBaseViewModel<ITag>
    {
        /// <summary>
        /// Protected so derived constructors can set it directly without running
        /// OnIsInEditModeChanged.
        /// </summary>
        protected bool mIsInEditMode;
        private bool mCanChangeTaggedState = true;

        public bool IsInEditMode
        {
            get
            {
                return mIsInEditMode;
            }
            // Unchanged values return early, so OnIsInEditModeChanged runs only on a real change
            // and only after IsInEditMode has been raised with the new value.
            set
            {
                if (mIsInEditMode == value)
                    return;

                mIsInEditMode = value;
                OnPropertyChanged("IsInEditMode");
                OnIsInEditModeChanged();
            }
        }

        protected virtual void OnIsInEditModeChanged()
        {
        }

        public bool CanChangeTaggedState
        {
            get
            {
                return mCanChangeTaggedState;
            }
            set
            {
                if (mCanChangeTaggedState == value)
                    return;

                mCanChangeTaggedState = value;
                OnPropertyChanged("CanChangeTaggedState");
            }
        }

        public bool CanStartDrag
        {
            get
            {
                return false;
            }
        }

        public bool HasMultipleSelectedTags
        {
            get
            {
                return false;
            }
        }

        protected TagTreeNodeViewModelBase(TreeBaseViewModel<ITag> containerTree, TreeNodeBaseViewModel<ITag> parentNode, ITag wrappedObject, ITreeAdapter<ITag> wrappedObjectTreeAdapter)
            : base(containerTree, parentNode, wrappedObject, wrappedObjectTreeAdapter)
        {
            // NOTE: Wrapped object tree adapter CAN be NULL because the tag for new place holder node holder is not tracked actually, cause the place holder tag must nevery be attached to tag wrapper tree, to not result in name validation failure.
        }

        /// <summary>
        /// Disables the node, marks it busy and locks its tagged state. StopLoading sets the three
        /// back to true, false and true.
        /// </summary>
        public void StartLoading()
        {
            this.IsEnabled = false;
            this.IsBusy = true;
            this.CanChangeTaggedState = false;
        }

        public void StopLoading()
        {
            this.IsEnabled = true;
            this.IsBusy = false;
            this.CanChangeTaggedState = true;
        }

        /// <summary>
        /// Returns null here, so a row supplies no data object unless a derived class overrides
        /// this method.
        /// </summary>
        public virtual DataObject GetDataObject()
        {
            return null;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            StopLoading();
        }
    }
}
