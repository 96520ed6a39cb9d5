using System;
using Connecter.Views;
using Connecter.Services;
using sybelio;

namespace Connecter.Services.LoadingDialogService
{
    /// <summary>
    /// Notes: 
    ///     - Do not define <see cref="ShowDialog"/> itself in the <see cref="IDialog"/>. This is because for each kind of dialog, <see cref="ShowDialog"/> implies something different.
    ///     - Each type of dialog should have its own appropriate "Show" method in the <see cref="IUIService"/>.
    ///     
    /// Keeping track of current loading state with [<see cref="LoadingDialogLoadingState"/>: <see cref="LoadingState"/>, <see cref="LoadingStateChanged"/>] is useful for 2 apparant reasons:
    ///     - To distinct between an actual loading dialog, or a loading dialog that is completed. Therefore, when something in the <see cref="LoadingDialog"/>'s life cycle is "wrong", things don't flip out.
    ///     - Get an event notification when the <see cref="LoadingDialog"/> is done - this is usefull for Model layer
    /// </summary>
    class LoadingDialog : DispatcherObjectBase<ILoadingDialog>, ILoadingDialog
    {
        private LoadingWindow mWindow;

        public string LoadingMessage
        {
            get
            {
                if (mWindow != null) return mWindow.LoadingMessage;
                return string.Empty;
            }
        }

        private LoadingDialogLoadingState mLoadingState;

        public LoadingDialogLoadingState LoadingState
        {
            get { return mLoadingState; }
            // Every assignment raises LoadingStateChanged, even when the value is unchanged.
            private set
            {
                mLoadingState = value;
                RaiseLoadingStateChanged(mLoadingState);
            }
        }

        /// <summary>
        /// volatile makes writes to the stop flag visible to reads on other threads without
        /// locking.
        /// </summary>
        private volatile bool mHasStopped;

        public event SingleValueArgsEventHandler<LoadingDialogLoadingState> LoadingStateChanged;

        private Action mOnDialogClosed;

        public LoadingDialog(LoadingWindow window, IDispatcherService dispatcher)
            : base(dispatcher)
        {
            mWindow = window;
            // The cancel button stays hidden unless ShowDialogWithCancelButton is used.
            mWindow.CancelButton.Visibility = System.Windows.Visibility.Hidden;
            // Make sure that any any resource used by the <see cref="WindowBase"/> object is cleaned up.
            mWindow.Closed += OnWindowClosedEventHandler;
            this.mLoadingState = LoadingDialogLoadingState.Unknown;
        }

        public void ShowDialog()
        {
            if (mHasStopped) return;

            // The state is set before ShowDialog because the modal call blocks until the window
            // closes.
            LoadingState = LoadingDialogLoadingState.Started;
            mWindow.ShowDialog();
        }

        public void ShowDialogWithCancelButton(Action onCancel)
        {
            if (mHasStopped) return;

            mWindow.CancelButton.Visibility = System.Windows.Visibility.Visible;
            // The button is shown and wired before ShowDialog, which blocks.
            mWindow.CancelButton.Click += (s, e) => onCancel();

            ShowDialog();
        }

        public void UpdateLoadingMessage(string loadingMessage)
        {
            if (mHasStopped)
                return;

            mWindow.LoadingMessage = loadingMessage;
        }

        public void StopLoading()
        {
            StopLoading("", null, null);
        }

        public void StopLoading(string doneMessage, LoadingDialogStatusMessage statusMessage, Action onDialogClosed)
        {
            if (mHasStopped)
            {
                // After a stop, the callback still runs at once, so callers always get their
                // continuation.
                if (onDialogClosed != null)
                    onDialogClosed();
                return;
            }

            mHasStopped = true;
            LoadingState = LoadingDialogLoadingState.Stopping;

            if (mWindow != null)
            {
                // The callback runs later, from the Closed handler.
                this.mOnDialogClosed = onDialogClosed;

                if (statusMessage != null)
                    mWindow.StatusMessage = statusMessage.Message;

                mWindow.StopLoading(doneMessage);

                // With an empty done message the window closes right away. Otherwise it stays open
                // showing the message, and the callback waits until it closes.
                if (StringUtil.IsNullOrEmpty(doneMessage))
                    mWindow.Close();
            }
        }

        private void RaiseLoadingStateChanged(LoadingDialogLoadingState loadingState)
        {
            var handler = LoadingStateChanged;
            if (handler != null)
                handler(this, new SingleValueEventArgs<LoadingDialogLoadingState>(loadingState));
        }

        private void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            try
            {
                if (mOnDialogClosed != null)
                {
                    // The callback is cleared after running so it runs at most once.
                    mOnDialogClosed();
                    this.mOnDialogClosed = null;
                }
            }
            finally
            {
                // The finally block detaches and drops the window even if the callback throws.
                // Afterwards LoadingMessage returns empty and StopLoading skips all window work.
                mWindow.Closed -= OnWindowClosedEventHandler;
                mWindow = null;
            }
        }
    }
}
