/*
 * Modal progress window for a duplicate scan, driven by the view model passed to the constructor.
 * Loading the window starts the process. The Close command asks the view model to cancel instead
 * of closing directly, and the window closes itself when the view model raises
 * CloseProcessRequest. Once closed, it stops the process and disposes the view model if it is a
 * BaseViewModel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels.DuplicateAssetsFinder;

namespace Connecter.Views
{
    public partial class DuplicateAssetsFinderProcessWindow : ChromelessWindow
    {
        public DuplicateAssetsFinderProcessWindow(IDuplicateAssetsFinderProcessViewModel viewModel)
        {
            this.mViewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings in the XAML resolve
            // against this view model from the start.
            this.DataContext = viewModel;

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecute));

            this.InitializeComponent();

            if (viewModel != null)
            {
                viewModel.CloseProcessRequest.Raised += this.OnCloseProcessRequestRaisedEventHandler;
            }
        }

        #region Protected Overridden Methods

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Stop the process.
            if (this.mViewModel != null)
            {
                // StopProcess runs on every close, whether the close came from the view model's
                // request or from elsewhere.
                this.mViewModel.StopProcess();

                if (this.mViewModel is ViewModels.BaseViewModel)
                {
                    (this.mViewModel as ViewModels.BaseViewModel).Dispose();
                }
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        #endregion

        #region Private Event Handlers

        private void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancel the Operation.
            if (this.mViewModel != null)
            {
                // This only cancels. The window stays open until the view model raises
                // CloseProcessRequest.
                this.mViewModel.CancelOperation();
            }
        }

        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Start the process.
            if (this.mViewModel != null)
            {
                // The process starts on Loaded rather than in the constructor, so the window is on
                // screen before the work begins.
                this.mViewModel.StartProcess();
            }
        }
        private void OnCloseProcessRequestRaisedEventHandler(object sender, EventArgs e)
        {
            OnCloseWindowRequested();
        }

        private void OnCloseWindowRequested()
        {
            this.Close();
        }
        #endregion

        private readonly IDuplicateAssetsFinderProcessViewModel mViewModel;
    }
}
