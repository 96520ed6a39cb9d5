/*
 * A loading dialog exposing its state and message, raising an event on state change, and shown
 * with a cancel callback or stopped with a final message.
 */
using System;
using sybelio;

namespace Connecter.Services
{
    public interface ILoadingDialog : IDispatcherObject<ILoadingDialog>, IDialog
    {
        LoadingDialogLoadingState LoadingState { get; }
        string LoadingMessage { get; }
        event SingleValueArgsEventHandler<LoadingDialogLoadingState> LoadingStateChanged;
        void UpdateLoadingMessage(string message);
        void ShowDialogWithCancelButton(Action onCancel);
        void StopLoading();
        void StopLoading(string message, LoadingDialogStatusMessage statusMessage, Action onDialogClosed);
    }
}
