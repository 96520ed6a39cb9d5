/*
 * Base view model for entries in the collections list, holding bindable state (name, enabled,
 * loading, edit mode, selection, drop feedback) whose setters notify only on a real change. Input
 * events are handed back through TryDispatch to KeyDown, where F2 starts a rename and Delete asks
 * the parent to delete its selection. Deselecting ends edit mode, and the delete state shows the
 * item as loading and disabled until it is exited. The context menu is the parent's shared
 * instance.
 */
namespace Connecter.ViewModels.Collections
{
    using System.Windows.Input;

    using Connecter.Input;

    internal class ItemCollectionsItemViewModelBase : DropHandlingViewModelBase, IContainName, IInputEventProcessor, IKeyDownInputHandler
    {
        protected readonly ItemCollectionsViewModel mParent;
        private bool mIsEnabled = true;
        protected string mName;
        private bool mIsLoading;
        protected bool mIsInEditMode;
        private bool mIsSelected;
        /// <summary>
        /// Protected so derived view models can set it directly, which skips the CanBeSelected
        /// change notification.
        /// </summary>
        protected bool mCanBeSelected = true;
        private bool mShowDropForFeedbackView;

        public ItemCollectionsItemViewModelBase(ItemCollectionsViewModel parent)
        {
            mParent = parent;
        }

        public string Name
        {
            get
            {
                return mName;
            }

            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning the
                // current name raises no notification; the other setters follow the same
                // skip-if-unchanged rule.
                if (string.Equals(mName, value))
                {
                    return;
                }

                mName = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }

            set
            {
                if (mIsEnabled == value)
                {
                    return;
                }

                mIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsLoading
        {
            get
            {
                return mIsLoading;
            }

            set
            {
                if (mIsLoading == value)
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public bool IsInEditMode
        {
            get
            {
                return mIsInEditMode;
            }

            set
            {
                if (mIsInEditMode == value)
                {
                    return;
                }

                mIsInEditMode = value;
                OnPropertyChanged("IsInEditMode");
                // The hook runs after the notification, so overrides see the new value already
                // published.
                OnIsInEditModeChanged();
            }
        }

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }

            set
            {
                if (mIsSelected == value)
                {
                    return;
                }

                mIsSelected = value;
                OnPropertyChanged("IsSelected");
                OnIsSelectedChanged();
            }
        }

        public bool CanBeSelected
        {
            get { return mCanBeSelected; }

            set
            {
                if (mCanBeSelected == value)
                {
                    return;
                }

                mCanBeSelected = value;
                OnPropertyChanged("CanBeSelected");
            }
        }

        public bool ShowDropForFeedbackView
        {
            get
            {
                return mShowDropForFeedbackView;
            }

            set
            {
                if (mShowDropForFeedbackView == value)
                {
                    return;
                }

                mShowDropForFeedbackView = value;
                OnPropertyChanged("ShowDropForFeedbackView");
            }
        }

        public CommonContextMenuWithTargetViewModel ContextMenuViewModel
        {
            get
            {
                // Every item returns the parent's single ElementContextMenuViewModel instead of
                // owning a menu.
                return mParent.ElementContextMenuViewModel;
            }
        }

        public bool ProcessInputEvent(InputEvent evnt)
        {
            // TryDispatch receives this object, which implements IKeyDownInputHandler, so key
            // events reach KeyDown below; the result reports whether the event was handled.
            return evnt.TryDispatch(this);
        }

        public bool KeyDown(KeyInputEvent keyInputEvent)
        {
            if (keyInputEvent.Key == Key.F2)
            {
                EnterRenameMode();
                return true;
            }

            if (keyInputEvent.Key == Key.Delete)
            {
                // Delete acts on the parent's whole selection, not only on this item, and the key
                // is reported as handled.
                mParent.DeleteSelection();
                return true;
            }

            return false;
        }

        protected virtual void OnIsInEditModeChanged()
        {
        }

        protected virtual void OnIsSelectedChanged()
        {
            // Deselecting an item also cancels its rename, so an item cannot stay in edit mode
            // once unselected; overrides must call this base to keep that rule.
            if (!mIsSelected)
            {
                IsInEditMode = false;
            }
        }

        internal void EnterRenameMode()
        {
            IsInEditMode = true;
        }

        internal virtual void EnterDeleteState()
        {
            // While a delete is pending the item shows as loading and is disabled; ExitDeleteState
            // reverses both flags.
            IsLoading = true;
            IsEnabled = false;
        }

        internal virtual void ExitDeleteState()
        {
            IsLoading = false;
            IsEnabled = true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Resetting IsLoading after base disposal raises its change notification if the item
            // was still loading.
            IsLoading = false;
        }
    }
}
