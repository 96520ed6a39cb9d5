using System;
using Connecter.Services;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Takes the popup notifications pushed to the queue and, on the dispatcher, gives each to the
    /// view model of a newly shown popup view (the main window shows them, see
    /// <see cref="IPopupNotificationViewModel"/>).
    /// </summary>
    public class PopupNotificationsPresenter
    {
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IDispatcherService mDispatcherService;
        private readonly Func<IPopupNotificationViewModel> mShowPopup;

        public PopupNotificationsPresenter(IPopupNotificationsQueue popupNotificationsQueue, IDispatcherService dispatcherService, Func<IPopupNotificationViewModel> showPopup)
        {
            mPopupNotificationsQueue = popupNotificationsQueue;
            mDispatcherService = dispatcherService;
            mShowPopup = showPopup;
        }

        /// <summary>
        /// Notifications pushed before the start are shown at once.
        /// </summary>
        public void Start()
        {
            // The queue raises its event on the pushing thread, under its lock.
            mPopupNotificationsQueue.NotificationsAvailable += (sender, e) => mDispatcherService.BeginInvoke(() => ShowQueuedNotifications());
            ShowQueuedNotifications();
        }

        private void ShowQueuedNotifications()
        {
            foreach (var notification in mPopupNotificationsQueue.DequeuNotifications())
            {
                mShowPopup().Initialize(notification);
            }
        }
    }
}
