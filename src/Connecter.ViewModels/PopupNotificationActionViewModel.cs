/*
 * Turns one popup button description into a caption and a command. The command runs the button's
 * action if there is one and logs any exception it throws on a thread-pool task rather than
 * letting it escape. It then closes the parent popup if the button asks for that, even after a
 * failed action.
 */
namespace Connecter.ViewModels {
	using sybelio;
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;
	using System;
	using System.Threading.Tasks;
	using Connecter.Services;

	internal class PopupNotificationActionViewModel {
		private readonly PopupNotificationViewModel mParent;

		public PopupNotificationActionViewModel(PopupNotificationViewModel parent, IButtonInfo buttonInfo) {
			mParent = parent;
			Caption = buttonInfo.Caption;
			Command = new DelegateCommand(() => {
				if (buttonInfo.Action != null) {
					try {
						buttonInfo.Action();
					} catch (Exception ex) {
						Task.Run(() => Log.Error(ex, "Error while executing button action"));
					}
				}
				if (buttonInfo.CloseOnButtonClick) {
					mParent.Close();
				}
			});
		}

		public string Caption { get; private set; }
		public DelegateCommand Command { get; private set; }
	}
}
