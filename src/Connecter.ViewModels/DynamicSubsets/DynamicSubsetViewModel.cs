/*
 * Holds one dynamic subset for display and forwards the user's actions on it to the subsets
 * manager. It takes its dialog, dispatcher, state, notification and manager services from the
 * parent DynamicSubsetsViewModel rather than holding its own. When it is built from an
 * IDynamicSubset, it listens to that model's PropertyChanged and copies Name, Index and the icon
 * back on the dispatcher's idle callback; OnDispose removes that listener. Rename, delete, source
 * update and reordering are async void calls that catch their own exceptions and log them, and all
 * but rename also push an error popup.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.DynamicSubsets
{
    internal class DynamicSubsetViewModel : BaseViewModel, IIndexable, IDataObjectProvider
    {
        private readonly DynamicSubsetsViewModel mParent;

        protected string mName;
        protected string mIconID;

        private bool mIsInEditMode;
        private int mIndex;
        private bool mIsMatchingCurrentState;

        internal IMessageDialog MessageDialog { get { return mParent.MessageDialog; } }
        internal IDispatcherService DispatcherService { get { return mParent.DispatcherService; } }
        internal ICurrentStateService currentStateService { get { return mParent.CurrentStateService; } }
        internal IDynamicSubsetsManager DynamicSubsetsManager { get { return mParent.DynamicSubsetsManager; } }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }

        /// <summary>
        /// Only the constructor that takes an IDynamicSubset sets this; the name/type/index
        /// constructor leaves it null.
        /// </summary>
        internal IDynamicSubset DynamicSubset { get; private set; }

        public string Name
        {
            get { return mName; }
            set
            {
                if (string.Equals(mName, value))
                    return;

                mName = value;
                OnPropertyChanged("Name");
            }
        }

        public string IconID
        {
            get { return mIconID; }
            set
            {
                if (string.Equals(mIconID, value))
                    return;

                mIconID = value;
                OnPropertyChanged("IconID");
            }
        }

        public bool IsInEditMode
        {
            get { return mIsInEditMode; }
            set
            {
                if (mIsInEditMode == value)
                    return;

                mIsInEditMode = value;
                OnPropertyChanged("IsInEditMode");
                OnIsInEditModeChanged();
            }
        }

        /// <summary>
        /// Only leaving edit mode with a Name that differs from the model's name asks for a rename,
        /// so entering edit mode or leaving it with the name unchanged does nothing. Because this
        /// is async void, a failure cannot reach the setter's caller, so it is only logged here.
        /// </summary>
        private async void OnIsInEditModeChanged()
        {
            if (!IsInEditMode && !string.Equals(Name, DynamicSubset.Name))
            {
                try
                {
                    await DynamicSubsetsManager.RenameSubsetAsync(DynamicSubset, Name);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while renaming dynamic subset");
                }
            }
        }

        public int Index
        {
            get { return mIndex; }
            set
            {
                if (mIndex == value)
                    return;

                mIndex = value;
                OnPropertyChanged("Index");
                OnIndexChanged();
            }
        }

        /// <summary>
        /// Every real Index change refreshes the parent's collection view, whether the UI set the
        /// index or the model's Index was copied in.
        /// </summary>
        private void OnIndexChanged()
        {
            mParent.RefreshCollectionView();
        }

        public bool IsMatchingCurrentState
        {
            get { return mIsMatchingCurrentState; }
            set
            {
                if (mIsMatchingCurrentState == value)
                    return;

                mIsMatchingCurrentState = value;
                OnPropertyChanged("IsMatchingCurrentState");
            }
        }

        public CommonContextMenuViewModel ContextMenuViewModel
        {
            get { return mParent.ContextMenuViewModel; }
        }

        public DelegateCommand EnterSubsetStateCommand { get; private set; }
        private void EnterSubsetStateCommandAction() { mParent.ActivateApplicationState(this); }

        /// <summary>
        /// Builds a view model that has no model object behind it: the icon comes from the type,
        /// and no PropertyChanged subscription is made.
        /// </summary>
        public DynamicSubsetViewModel(DynamicSubsetsViewModel parent, string name, DynamicSubsetType type, int index)
        {
            mParent = parent;
            mIndex = index;
            mName = name;
            mIconID = type.GetIconID();

            // Commands
            EnterSubsetStateCommand = new DelegateCommand(EnterSubsetStateCommandAction);
        }

        /// <summary>
        /// Writes the model's current values straight into the fields, not through the setters, so
        /// construction raises no PropertyChanged, starts no rename and causes no parent refresh.
        /// </summary>
        public DynamicSubsetViewModel(DynamicSubsetsViewModel parent, IDynamicSubset dynamicSubset)
        {
            mParent = parent;
            DynamicSubset = dynamicSubset;
            mIndex = dynamicSubset.Index;
            mName = DynamicSubset.Name;
            mIconID = DynamicSubset.Source.GetIconID();

            // Commands
            EnterSubsetStateCommand = new DelegateCommand(EnterSubsetStateCommandAction);

            // Events
            DynamicSubset.PropertyChanged += OnDynamicSubsetPropertyChangedEventHandler;
        }

        public DataObject GetDataObject()
        {
            return DataObjectService.CreateDataObjectForDynamicSubset(DynamicSubset);
        }

        internal void EnterRenameMode() { IsInEditMode = true; }

        /// <summary>
        /// The manager's status decides the popup: Successful shows an info popup and
        /// InvalidApplicationState shows a warning. Any other status shows nothing. On an
        /// exception, the log write is queued with Task.Run and not awaited, while the error popup
        /// is pushed at once.
        /// </summary>
        internal async void UpdateFromCurrentState()
        {
            try
            {
                switch (await DynamicSubsetsManager.UpdateSubsetSourceAsync(DynamicSubset))
                {
                    case CreateUpdateDynamicSubsetFromCurrentStateStatus.Successful:
                        PopupNotificationsQueue.PushNotification("Successfully updated from the current state.");
                        break;

                    case CreateUpdateDynamicSubsetFromCurrentStateStatus.InvalidApplicationState:
                        PopupNotificationsQueue.PushWarnNotification("To add new “Dynamic subsets”, first browse a folder,\nselect one or more tags or do a search.");
                        break;
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while updating subset"));
                PopupNotificationsQueue.PushErrorNotification("Updating dynamic subset failed");
            }
        }

        internal async void Delete()
        {
            try
            {
                // The subset is deleted only when the answer is Yes; any other dialog result
                // leaves it in place.
                if (await MessageDialog.ShowQuestionWithWarningAsync(
                    "Are you sure you want to delete this dynamic subset?\nThere is no undo!",
                    "Yes, Delete", "No") == MessageDialogResult.Yes)
                    await DynamicSubsetsManager.DeleteSubsetAsync(DynamicSubset);
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while deleting subset"));
                PopupNotificationsQueue.PushErrorNotification("Deleting dynamic subset failed");
            }
        }

        /// <summary>
        /// Sends the view model's current Index to the manager. This is the reverse of the event
        /// handler below, which copies the model's Index into the view model.
        /// </summary>
        internal async void UpdateDynamicSubsetIndexFromViewModel()
        {
            try
            {
                await DynamicSubsetsManager.ChangeDynamicSubsetIndexPriorityAsync(DynamicSubset, Index);
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while updating ordering priority"));
                PopupNotificationsQueue.PushErrorNotification("Error while updating ordering");
            }
        }

        internal void RefreshIsMatchingCurrentState()
        {
            // The result comes from the subset's Source, checked against the current state
            // service, and goes through the setter, so a notification is raised only when the
            // value flips.
            IsMatchingCurrentState = DynamicSubset.Source.IsMatchingCurrentState(currentStateService);
        }

        private void RefreshIcon() { IconID = DynamicSubset.Source.GetIconID(); }

        private void OnDynamicSubsetPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The updates are deferred to the dispatcher's idle callback, so the bound properties
            // change there and not on the thread that raised the event. Other property names are
            // ignored.
            DispatcherService.OnApplicationIdleAsync(() =>
            {
                if (e.PropertyName == nameof(IDynamicSubset.Name)) Name = DynamicSubset.Name;
                else if (e.PropertyName == nameof(IDynamicSubset.Source)) RefreshIcon();
                else if (e.PropertyName == nameof(IDynamicSubset.Index)) Index = DynamicSubset.Index;
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // The guard is needed because the name/type/index constructor never subscribes and
            // leaves DynamicSubset null.
            if (DynamicSubset != null)
                DynamicSubset.PropertyChanged -= OnDynamicSubsetPropertyChangedEventHandler;
        }
    }
}
