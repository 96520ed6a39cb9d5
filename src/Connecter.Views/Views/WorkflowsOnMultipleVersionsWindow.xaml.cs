namespace Connecter.Views
{
    using System.Collections.Generic;
    using Controls;
    using Model.BusinessObjects;
    using UI.Items;
    using ViewModels;
    using System.Windows;
    using System.Windows.Input;

    public partial class WorkflowsOnMultipleVersionsWindow
    {
        private readonly WorkflowsOnMultipleVersionsDialogOptions mOptions;

        public WorkflowsOnMultipleVersionsWindow(WorkflowsOnMultipleVersionsDialogOptions options)
        {
            InitializeComponent();

            // Stored now but used only in OnLoaded, after the XAML DataContext exists.
            mOptions = options;
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            // Initialization waits for Loaded rather than the constructor, so the view model gets
            // the items once the window is live. If DataContext is not the expected type, nothing
            // is initialized.
            var viewModel = this.DataContext as IInitializableViewModel<IEnumerable<IBaseItem>>;
            viewModel?.Initialize(mOptions.Items);
        }

        /// <summary>
        /// Raised whenever the user moves mouse over the header.
        /// </summary>
        private void OnHeaderMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check; it lets the custom
            // header move the window.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        /// <summary>
        /// Raised whenever the user clicks the save button.
        /// </summary>
        private void OnASaveButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Raised whenever the user clicks the cancel button.
        /// </summary>
        private void OnCancelButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            // False also closes the window; the caller tells this apart from save by the result.
            DialogResult = false;
        }
    }
}
