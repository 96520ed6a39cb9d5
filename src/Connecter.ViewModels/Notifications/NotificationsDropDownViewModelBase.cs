/*
 * Drop-down list of notifications fed from a notification queue. After Initialize, each
 * NotificationsAvailable event schedules a drain of the queue on system idle. Drained items are
 * wrapped by the subclass's CreateViewModel, appended, and trimmed to the newest 20.
 * HasNotifications and IsNotificationsDropDownOpened are kept in step when items are removed one
 * by one or all at once, and subclasses get hooks for opening, new batches and the list emptying.
 * NotificationViewModel removes itself through the callback that the drop-down passes in.
 */
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Connecter.ViewModels.Notifications
{
    /// <summary>
    /// Viewmodel for the notoifications drop-down.
    /// </summary>
    internal abstract class NotificationsDropDownViewModelBase<TNotification> : BaseViewModel
    {
        /// <summary>
        /// Cap on kept items. For example, 18 kept plus 5 new gives 23, so the 3 oldest at the
        /// front are removed and 20 remain.
        /// </summary>
        private const int MaxNotificationsCount = 20;

        private readonly IDispatcherService mDispatcherService;
        private readonly ICommonNotificationsQueue<TNotification> mNotificationsQueue;
        private DelegateCommand mClearAllNotificationsCommand;
        private bool mIsNotificationsDropDownOpened;
        private bool mHasNotifications;
        private ListCollectionView mNotificationsCollectionView;
        private System.Collections.ObjectModel.ObservableCollection<BaseViewModel> mNotifications;

        public Boolean IsAvailable
        {
            get
            {
                // A queue that is not a workspace queue always counts as available; a workspace
                // queue defers to its IsSupported flag.
                return (mNotificationsQueue is IWorkspaceNotificationsQueue) == false || ((IWorkspaceNotificationsQueue)mNotificationsQueue).IsSupported;
            }
        }

        public ICollectionView Notifications => mNotificationsCollectionView;

        /// <summary>
        /// Gets a value indicating whether the viewmodel has notifications.
        /// </summary>
        public Boolean HasNotifications
        {
            get { return mHasNotifications; }
            private set
            {
                if (mHasNotifications == value)
                {
                    return;
                }

                mHasNotifications = value;
                OnPropertyChanged("HasNotifications");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the notifications drop-down list was opened by the user.
        /// </summary>
        public Boolean IsNotificationsDropDownOpened
        {
            get { return mIsNotificationsDropDownOpened; }
            set
            {
                if (mIsNotificationsDropDownOpened == value)
                {
                    return;
                }

                mIsNotificationsDropDownOpened = value;
                OnPropertyChanged("IsNotificationsDropDownOpened");

                // The subclass hook runs only on a real change and after the property
                // notification.
                OnIsNotificationsDropDownOpenedChanged(mIsNotificationsDropDownOpened);
            }
        }

        protected virtual void OnIsNotificationsDropDownOpenedChanged(Boolean value) { }

        public ICommand ClearAllNotificationsCommand => mClearAllNotificationsCommand;

        private void ClearAllNotificationsAction()
        {
            // Clears the list directly, so the notifications are not told they were closed by the
            // user, which RemoveAction does.
            mNotifications.Clear();
            IsNotificationsDropDownOpened = false;
            HasNotifications = false;
            OnAllNotificatonsRemoved();
        }

        #region Constructors

        public NotificationsDropDownViewModelBase(IDispatcherService dispatcherService, ICommonNotificationsQueue<TNotification> notificationsQueue)
        {
            mDispatcherService = dispatcherService;
            mNotificationsQueue = notificationsQueue;
            mNotifications = new System.Collections.ObjectModel.ObservableCollection<BaseViewModel>();
            // The view wraps the same ObservableCollection, so adds and removes show up in it
            // without copying.
            mNotificationsCollectionView = new ListCollectionView(mNotifications);
            mNotificationsCollectionView.CustomSort = NotificationsSorter.Instance;
            mClearAllNotificationsCommand = new DelegateCommand(ClearAllNotificationsAction);
        }

        public void Initialize()
        {
            mNotificationsQueue.NotificationsAvailable += OnNotificationsAvailableEventHandler;
            // Drains right after subscribing, so items queued before Initialize are shown too.
            DisplayNotoficationsInQueue();
        }

        #endregion Constructors

        protected void RemoveNotification(BaseViewModel notificationViewModel)
        {
            mNotifications.Remove(notificationViewModel);
            // Removing one item keeps the drop-down open while others remain; removing the last
            // one closes it and calls OnAllNotificatonsRemoved.
            if (mNotifications.Count > 0)
            {
                HasNotifications = true;
                IsNotificationsDropDownOpened = true;
            }
            else
            {
                HasNotifications = false;
                IsNotificationsDropDownOpened = false;

                OnAllNotificatonsRemoved();
            }
        }

        protected abstract BaseViewModel CreateViewModel(TNotification notification);

        /// <summary>
        /// Dequeues everything that is pending. An empty batch only refreshes HasNotifications from
        /// the existing list and leaves that list untouched.
        /// </summary>
        private void DisplayNotoficationsInQueue()
        {
            var availableNotifications = mNotificationsQueue.DequeuNotifications();
            if (availableNotifications.Any() == false)
            {
                HasNotifications = mNotifications.Count > 0;
                return;
            }

            foreach (var notificationInfo in availableNotifications)
            {
                AddNotification(notificationInfo);
            }

            RemoveOlderNotificationsIfNecessary();

            // The list can't be empty here, because at least one item was just added and trimming
            // leaves 20.
            HasNotifications = true;

            // The hook receives the whole dequeued batch, including any items just trimmed away
            // when a batch exceeds the cap.
            OnNotificationsAvailable(availableNotifications);
        }

        private void AddNotification(TNotification notification)
        {
            var notificationVM = CreateViewModel(notification);
            mNotifications.Add(notificationVM);
        }

        private void RemoveOlderNotificationsIfNecessary()
        {
            if (mNotifications.Count > MaxNotificationsCount)
            {
                var numberOfNotificationsToRemove = mNotifications.Count - MaxNotificationsCount;

                for (int i = 0; i < numberOfNotificationsToRemove; i++)
                {
                    // Index 0 holds the oldest item, because new items are only ever appended at
                    // the end.
                    mNotifications.RemoveAt(0);
                }
            }
        }

        protected virtual void OnAllNotificatonsRemoved() { }
        protected virtual void OnNotificationsAvailable(IEnumerable<TNotification> notifications) { }

        #region Event Handlers

        private void OnNotificationsAvailableEventHandler(Object sender, EventArgs e)
        {
            // Draining is deferred until the system is idle instead of running inside the queue's
            // event.
            mDispatcherService.OnSystemIdleAsync(() =>
            {
                DisplayNotoficationsInQueue();
            });
        }

        #endregion Event Handlers

        protected override void OnDispose()
        {
            base.OnDispose();
            // Only the queue subscription is undone; items already in the list stay where they
            // are.
            mNotificationsQueue.NotificationsAvailable -= OnNotificationsAvailableEventHandler;
        }
    }

    internal class NotificationsSorter : System.Collections.IComparer
    {
        public Int32 Compare(Object x, Object y)
        {
            return 1;
        }

        public static readonly NotificationsSorter Instance = new NotificationsSorter();
    }

    internal class NotificationsDropDownViewModel : NotificationsDropDownViewModelBase<INotification>
    {
        public NotificationsDropDownViewModel(IDispatcherService dispatcherService, INotificationsQueue notificationsQueue)
            : base(dispatcherService, notificationsQueue)
        {
        }

        protected override BaseViewModel CreateViewModel(INotification notification)
        {
            // RemoveNotification is passed in so each item can take itself out of this list.
            return new NotificationViewModel(notification, RemoveNotification);
        }
    }

    internal class NotificationViewModel : BaseViewModel
    {
        private readonly INotification mNotification;
        private readonly Action<BaseViewModel> mRemoveAction;
        private DelegateCommand mRemoveCommand;
        private readonly DelegateCommand mApplyNotificationCommand;

        public String Message => mNotification.Message;

        public Boolean CanApply { get; private set; }

        public String ApplyNotificationCommandName { get; private set; }

        public ICommand RemoveCommand => mRemoveCommand;

        /// <summary>
        /// Removes the item from the list first, then tells the notification that the user closed
        /// it.
        /// </summary>
        private void RemoveAction()
        {
            mRemoveAction(this);
            mNotification.OnClosedByUser();
        }

        public ICommand ApplyNotificationCommand => mApplyNotificationCommand;

        public void ApplyAction()
        {
            // Only the first action is used; with no actions the call does nothing.
            var action = mNotification.Actions.FirstOrDefault();
            if (action != null)
            {
                action.Execute();
                // Removal after execution depends on the action's own flag, and unlike
                // RemoveAction, OnClosedByUser is not called.
                if (action.RemoveNotificationOnExecute)
                {
                    mRemoveAction(this);
                }
            }
        }

        #region Constructors

        public NotificationViewModel(INotification notification, Action<BaseViewModel> removeAction)
        {
            mNotification = notification;
            mRemoveAction = removeAction;

            if (notification.Actions.Any())
            {
                CanApply = true;
                // ApplyNotificationCommandName stays null when the notification has no actions.
                ApplyNotificationCommandName = notification.Actions.First().Name;
            }
            CanApply = notification.Actions.Any();

            // Neither command has a can-execute check; ApplyAction itself copes with an empty
            // action list.
            mRemoveCommand = new DelegateCommand(RemoveAction);
            mApplyNotificationCommand = new DelegateCommand(ApplyAction);
        }

        #endregion Constructors
    }
}
