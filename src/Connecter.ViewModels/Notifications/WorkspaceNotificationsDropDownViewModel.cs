/*
 * Drop-down list of workspace change notifications that builds one WorkspaceNotificationViewModel
 * per notification and keeps a ShouldNotifyForNotification flag for the UI. The flag turns on when
 * an incoming batch holds at least one change made by another app instance. It turns off when the
 * drop-down closes or every notification is removed.
 */
namespace Connecter.ViewModels.Notifications {
	using sybelio;
	using System.Collections.Generic;
	using System.Linq;
	using Connecter.Services;

	internal class WorkspaceNotificationsDropDownViewModel : NotificationsDropDownViewModelBase<IWorkspaceChangeNotification> {
		private bool mShouldNotifyForNotifications;

		public WorkspaceNotificationsDropDownViewModel(IDispatcherService dispatcherService, IWorkspaceNotificationsQueue notificationsQueue)
			: base(dispatcherService, notificationsQueue) {
		}

		public bool ShouldNotifyForNotification {
			get { return mShouldNotifyForNotifications; }
			set {
				if (mShouldNotifyForNotifications == value) {
					return;
				}
				mShouldNotifyForNotifications = value;
				OnPropertyChanged("ShouldNotifyForNotification");
			}
		}

		protected override BaseViewModel CreateViewModel(IWorkspaceChangeNotification notification) {
			return new WorkspaceNotificationViewModel(notification, RemoveNotification);
		}

		protected override void OnIsNotificationsDropDownOpenedChanged(bool value) {
			if (value == false) {
				ShouldNotifyForNotification = false;
			}
		}

		protected override void OnAllNotificatonsRemoved() {
			ShouldNotifyForNotification = false;
		}

		protected override void OnNotificationsAvailable(IEnumerable<IWorkspaceChangeNotification> notifications) {
			// Once set, the flag stays on until the drop-down closes or the list is cleared; a
			// batch made only of this instance's own changes never resets it.
			if (ShouldNotifyForNotification == false) {
				ShouldNotifyForNotification = notifications.Any(n => n.IsChangeFromThisAppInstance == false);
			}
		}
	}
}
