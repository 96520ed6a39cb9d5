/*
 * Wraps one workspace change notification for display, exposing its message and a command that
 * passes this view model to the remove callback supplied by the owner, which decides how the entry
 * is taken out.
 */
namespace Connecter.ViewModels.Notifications {
	using sybelio.Presentation.WPF.Commands;
	using System;
	using System.Windows.Input;

	internal class WorkspaceNotificationViewModel : BaseViewModel {
		private readonly IWorkspaceChangeNotification mNotification;
		private readonly Action<BaseViewModel> mRemoveAction;
		private DelegateCommand mRemoveCommand;

		public WorkspaceNotificationViewModel(IWorkspaceChangeNotification notification, Action<BaseViewModel> removeAction) {
			this.mNotification = notification;
			this.mRemoveAction = removeAction;
			mRemoveCommand = new DelegateCommand(RemoveAction);
		}

		private void RemoveAction() {
			mRemoveAction(this);
		}

		public string Message {
			get { return mNotification.Message; }
		}

		public ICommand RemoveCommand {
			get { return mRemoveCommand; }
		}
	}
}
