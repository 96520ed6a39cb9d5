/*
 * Main window of the duplicate-asset finder. It binds the Close command and listens for two
 * requests from its view model. A process request sets ShowWindow to false and shows a modal
 * progress window; ShowWindow is set back to true only if that process was canceled. A results
 * request shows a modal results window and always sets ShowWindow to true afterwards. Closing the
 * window disposes the view model when it is a BaseViewModel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;
using Connecter.ViewModels.DuplicateAssetsFinder;
using sybelio;

namespace Connecter.Views
{
    public partial class DuplicateAssetsFinderMainWindow : ChromelessWindow
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        public DuplicateAssetsFinderMainWindow()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecute));

            this.InitializeComponent();

            // DataContext comes from the XAML, so it is read after InitializeComponent. If it is
            // not a main view model, no request handlers are attached.
            this.mViewModel = this.DataContext as IDuplicateAssetsFinderMainViewModel;
            if (this.mViewModel != null)
            {
                this.mViewModel.ShowProcessRequest.Raised += this.OnShowProcessRequestRaisedEventHandler;
                this.mViewModel.ShowResultsRequest.Raised += this.OnShowResultsRequestRaisedEventHandler;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Disposal follows base.OnClosed, so it happens only once the window has actually
            // closed.
            BaseViewModel vm = this.DataContext as BaseViewModel;
            if (vm != null)
            {
                vm.Dispose();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The Close command first closes any open file-format dropdown. The window itself
            // closes only on a Close command issued while no dropdown is open.
            if (this.mViewModel.HasFileFormatsDropDownOpened == true)
            {   // Close the open dropdown first.
                this.mViewModel.CloseOpenedFileFormatsDropdowns();
            }
            else
            {   // Close the window.
                this.Close();
            }
        }

        private void OnShowProcessRequestRaisedEventHandler(object sender, SingleValueEventArgs<IDuplicateAssetsFinderProcessViewModel> e)
        {
            IDuplicateAssetsFinderProcessViewModel vm = e.Value;

            // View.
            this.mProcessWindow = new DuplicateAssetsFinderProcessWindow(vm) { Owner = this };

            // Main ViewModel.
            IDuplicateAssetsFinderMainViewModel mainVM = this.DataContext as IDuplicateAssetsFinderMainViewModel;
            if (mainVM != null)
            {
                mainVM.ShowWindow = false;
            }

            try
            {
                // ShowDialog blocks until the progress window closes, and the finally block runs
                // even if it throws. If the process finished without being canceled, ShowWindow
                // stays false here.
                this.mProcessWindow.ShowDialog();
            }
            finally
            {   // I.E: User cancelled.
                if (vm.IsCanceled == true)
                {
                    mainVM.ShowWindow = true;
                }
            }
        }

        private void OnShowResultsRequestRaisedEventHandler(object sender, SingleValueEventArgs<IDuplicateAssetsFinderResultsViewModel> e)
        {
            IDuplicateAssetsFinderResultsViewModel vm = e.Value;

            // View.
            DuplicateAssetsFinderResultsWindow w = new DuplicateAssetsFinderResultsWindow(vm) { Owner = this };

            // Main ViewModel.
            IDuplicateAssetsFinderMainViewModel mainVM = this.DataContext as IDuplicateAssetsFinderMainViewModel;

            try
            {
                w.ShowDialog();
            }
            finally
            {
                // ShowWindow is set to true whether the results dialog closes normally or throws.
                mainVM.ShowWindow = true;
            }
        }

        private DuplicateAssetsFinderProcessWindow mProcessWindow;

        private readonly IDuplicateAssetsFinderMainViewModel mViewModel;
    }
}
