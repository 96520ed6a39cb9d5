/*
 * Shows a draggable, chromeless progress window whose loading state and messages are
 * change-notifying properties for data binding. The caller builds it with a loading message and
 * may attach a cancellation source to its Cancel button. It ends the wait with StopLoading, which
 * sets the done message before turning IsLoading off. The window closes through the standard Close
 * command, and its size depends on whether it throws a shadow or runs the non-Aero setup.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sybelio.Diagnostics;
using System;
using System.Threading;
using Connecter.Controls;

namespace Connecter.Views
{
    public partial class LoadingWindow : ChromelessWindow, INotifyPropertyChanged
    {
        #region Private Fields

        private bool mIsLoading;
        private bool mShowBorder;
        private string mLoadingMessage;
        private string mDoneMessage;
        private string mStatusMessage;

        #endregion Private Fields

        public event PropertyChangedEventHandler PropertyChanged;

        public LoadingWindow(string loadingMessage)
        {
            // Set before InitializeComponent while no handler is attached to PropertyChanged yet,
            // so no change event is raised for these first values.
            this.IsLoading = true;

            this.LoadingMessage = loadingMessage;

            // Any element that raises ApplicationCommands.Close within this window reaches the
            // handler below and closes it.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.OnCloseCommandEvecutedEventHandler));

            // A window without a shadow gets 360 by 240; NonAeroInitialization sets its own 380 by
            // 260 instead.
            if (!this.ThrowShadow)
            {
                this.Width = 360d;
                this.Height = 240d;
            }

            this.InitializeComponent();
        }

        #region Public properties

        public bool IsLoading
        {
            get { return this.mIsLoading; }
            set
            {
                if (Equals(this.mIsLoading, value))
                {
                    return;
                }

                this.mIsLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        public bool ShowBorder
        {
            get { return this.mShowBorder; }
            set
            {
                if (this.mShowBorder == value)
                {
                    return;
                }

                this.mShowBorder = value;
                this.RaisePropertyChanged("ShowBorder");
            }
        }

        public string LoadingMessage
        {
            get { return this.mLoadingMessage; }
            set
            {
                if (Equals(this.mLoadingMessage, value))
                {
                    return;
                }

                this.mLoadingMessage = value;
                this.RaisePropertyChanged("LoadingMessage");
            }
        }

        public string DoneMessage
        {
            get { return this.mDoneMessage; }
            set
            {
                if (Equals(this.mDoneMessage, value))
                {
                    return;
                }

                this.mDoneMessage = value;
                this.RaisePropertyChanged("DoneMessage");
            }
        }

        public string StatusMessage
        {
            get { return this.mStatusMessage; }
            set
            {
                if (string.Equals(this.mStatusMessage, value))
                {
                    return;
                }

                this.mStatusMessage = value;
                this.RaisePropertyChanged("StatusMessage");
            }
        }

        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Each call adds another Click handler, so one click cancels every source attached so far.
        /// An exception from Cancel, such as a disposed source or a failing callback, is logged and
        /// not rethrown, so it does not escape the click handler.
        /// </summary>
        public void AddCancellation(CancellationTokenSource tokenSource)
        {
            this.CancelButton.Click += delegate
            {
                try
                {
                    tokenSource.Cancel();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while cancelling");
                }
            };
        }

        /// <summary>
        /// The done message is set first, so anything that reacts to IsLoading turning false
        /// already sees the new message.
        /// </summary>
        public void StopLoading(string doneMessage)
        {
            this.DoneMessage = doneMessage;

            this.IsLoading = false;
        }
        #endregion

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so the null check and the call use the same delegate, even if a
            // handler is removed in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void NonAeroInitialization()
        {
            this.Width = 380d;
            this.Height = 260d;
            base.NonAeroInitialization();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Runs after the base handling, so pressing the left button on any part of the window
            // that lets the event reach here starts moving the whole window.
            this.DragMove();
        }

        private void OnCloseCommandEvecutedEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
