/*
 * Wraps a notification for display, with a remove command and an apply command that runs only the
 * notification's first action. Both commands reuse the removal callback supplied by the owner,
 * which receives this view model.
 */
using System.Linq;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels
{
	class NotificationViewModel: BaseViewModel
	{
		readonly INotification mNotification;
		public string Message { get { return mNotification.Message; } }
		public bool CanApply { get; private set; }
		public string ApplyNotificationCommandName { get; private set; }

		DelegateCommand mRemoveCommand;
		public ICommand RemoveCommand { get { return mRemoveCommand; } }

		readonly System.Action<NotificationViewModel> mRemoveAction;
		void RemoveAction()
		{
			// The owner's callback runs before the notification is told it was closed by the user.
			mRemoveAction(this);
			mNotification.OnClosedByUser();
		}

		readonly DelegateCommand mApplyNotificationCommand;
		public ICommand ApplyNotificationCommand { get { return mApplyNotificationCommand; } }

		public void ApplyAction()
		{
			// Only the first action is used; with no actions, applying does nothing.
			var action = mNotification.Actions.FirstOrDefault();
			if (action != null)
			{
				action.Execute();

				// Removal after apply goes through the callback alone, so OnClosedByUser is not
				// called on this path.
				if (action.RemoveNotificationOnExecute)
					mRemoveAction(this);
			}
		}

		public NotificationViewModel(INotification notification, System.Action<NotificationViewModel> removeAction)
		{
			mNotification = notification;
			mRemoveAction = removeAction;
			if (notification.Actions.Any())
			{
				CanApply = true;
				ApplyNotificationCommandName = notification.Actions.First().Name;
			}
			// CanApply ends up true exactly when there is at least one action; otherwise
			// ApplyNotificationCommandName stays null.
			CanApply = notification.Actions.Any();
			mRemoveCommand = new DelegateCommand(RemoveAction);
			mApplyNotificationCommand = new DelegateCommand(ApplyAction);
		}
	}
}
