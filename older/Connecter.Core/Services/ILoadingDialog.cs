/*
 * Declares a loading dialog whose message can change while it is shown, with an optional cancel
 * callback, and a stop that can show a closing status.
 */
using System;

namespace Connecter.Services
{
	public interface ILoadingDialog : IDispatcherObject<ILoadingDialog>, IDialog
	{
		string LoadingMessage { get; }

		void UpdateLoadingMessage(string message);

		void ShowDialogWithCancelButton(Action onCancel);

		void StopLoading();

		void StopLoading(string message, LoadingDialogStatusMessage statusMessage, Action onDialogClosed);
	}
}
