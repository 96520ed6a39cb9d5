using System;
using System.Windows.Input;

using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	/// <summary>
	/// View model that holds the data defining the workspace notification and provides a way to dismiss it.
	/// </summary>
	internal class WorkspaceNotificationViewModel : BaseViewModel
	{
		#region Private data members

		private readonly IWorkspaceChangeNotification mNotification;
		private readonly Action<WorkspaceNotificationViewModel> mRemoveAction;
		private DelegateCommand mRemoveCommand;

		#endregion // Private data members

		#region Public properties

		/// <summary>
		/// Convenience getter to retrieve the message of the notification.
		/// </summary>
		public string Message
		{
			get
			{
				return mNotification.Message;
			}
		}

		/// <summary>
		/// Command to invoke to dismiss the notification.
		/// </summary>
		public ICommand RemoveCommand
		{
			get
			{
				return mRemoveCommand;
			}
		}

		#endregion // Public properties

		#region Private methods

		/// <summary>
		/// Method that will be invoked when the command from the <see cref="RemoveCommand"/> property will get invoked.
		/// </summary>
		private void RemoveAction()
		{
			// The view model passes itself so the owner can find and drop this exact instance from
			// whatever collection holds it; the owner decides what removal means.
			mRemoveAction(this);
		}

		#endregion // Private methods

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceNotificationViewModel"/> class using the provided parameters.
		/// </summary>
		/// <param name="notification">Notification model object.</param>
		/// <param name="removeAction">Action to be executed when the notification is to be removed.</param>
		public WorkspaceNotificationViewModel(IWorkspaceChangeNotification notification, Action<WorkspaceNotificationViewModel> removeAction)
		{
			mNotification = notification;
			mRemoveAction = removeAction;
			// The command is created once here and never replaced, so bindings to RemoveCommand
			// keep working; no can-execute delegate is given, so it stays enabled.
			mRemoveCommand = new DelegateCommand(RemoveAction);
		}
	}
}
