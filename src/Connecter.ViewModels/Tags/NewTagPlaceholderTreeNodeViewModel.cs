/*
 * A placeholder node where the user types the name of a new tag. It starts in edit mode on a dummy
 * tag and cannot be selected, expanded or dropped onto. When edit mode ends, the node disables
 * itself and hands itself to the container tree to confirm the new tag. Half a second later it
 * shows as busy, unless dispose has cancelled that delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;
using sybelio.Collections;

namespace Connecter.ViewModels.Tags
{
    public class NewTagPlaceholderTreeNodeViewModel : TagTreeNodeViewModel
    {
        #region Constants

        private const double LoadingDelayInSeconds = 0.5;
        private const string NewTag = "New Tag";

        #endregion

        /// <summary>
        /// Shared by the delayed busy step and OnDispose; cancelling it keeps a disposed node from
        /// being marked busy later.
        /// </summary>
        private readonly CancellationTokenSource mShowLoadingCTS;

        public override string Name
        {
            get { return mName; }
            set
            {
                // Surrounding whitespace is removed, and a name that becomes empty falls back to
                // "New Tag".
                mName = value.Trim();
                if (string.IsNullOrEmpty(mName))
                {
                    mName = NewTag;
                }
            }
        }

        protected override void OnIsInEditModeChanged()
        {
            base.OnIsInEditModeChanged();
            if (!IsInEditMode)
            {
                this.IsEnabled = false;
                ContainerTree.ConfirmAddNewTag(this);

                // The busy indicator appears only if confirmation has not finished the node within
                // LoadingDelayInSeconds. CaptureContext sets the flag back on the captured
                // context.
                Task.Delay(TimeSpan.FromSeconds(LoadingDelayInSeconds), mShowLoadingCTS.Token)
                    .CaptureContext()
                    .WhenFinishes(() =>
                    {
                        // Skips the busy flag once dispose has requested cancellation.
                        if (mShowLoadingCTS.IsCancellationRequested)
                        {
                            return;
                        }

                        IsBusy = true;
                    });
            }
        }

        public override bool CanBeSelected
        {
            get { return false; }
        }

        public NewTagPlaceholderTreeNodeViewModel(TagsTreeViewModel container, 
            TagTreeNodeViewModel parent, 
            ITreeAdapter<ITag> wrappedObjectTreeAdapter)
            : base(container, parent, container.TagsManager.CreateDummyTag(NewTag, double.MaxValue), wrappedObjectTreeAdapter)
        {
            IsInEditMode = true;
            // This sets the field directly and bypasses the Name setter's trimming.
            mName = NewTag;
            ShowTagUntagCheckbox = false;
            mShowLoadingCTS = new CancellationTokenSource();
        }

        internal override void LoadChildren()
        {
        }

        protected override bool CanEnterEditMode()
        {
            return true;
        }

        protected override void OnIsExpandedChanged()
        {
        }

        protected override void CompleteDropAction(DataObject data)
        {
        }

        protected override bool CanCompleteDrop(DataObject data)
        {
            return false;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Cancelling first stops a pending busy flag. IsBusy is then cleared in case the delay
            // had already set it.
            mShowLoadingCTS.Cancel();
            IsBusy = false;
        }
    }
}
