/*
 * Hosts the add-new-version dialog. The constructor keeps the options and wires file drops on the
 * previews panel. The Loaded step passes the options to the view model and focuses the description
 * box. The two buttons set DialogResult to true or false, and dragging the header with the left
 * button moves the window.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Interactivity;
using Connecter.UI.Items;
using Connecter.ViewModels;

namespace Connecter.Views
{
    public partial class AddNewVersionDialog : WindowBase
    {
        /// <summary>
        /// Kept until OnLoaded, because the view model is initialized there rather than in the
        /// constructor.
        /// </summary>
        private readonly AddNewVersionDialogOptions mOptions;

        public AddNewVersionDialog(AddNewVersionDialogOptions options)
        {
            mOptions = options;
            InitializeComponent();
            AttachPreviewsDropBehavior();
        }

        /// <summary>
        /// Files dropped on the previews become the version's custom previews: the drop commands of
        /// the panel's view model (VersionPreviewsViewModel), followed through the panel.
        /// </summary>
        private void AttachPreviewsDropBehavior()
        {
            var dropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(PreviewsPanel);
            var dragDropBehavior = new DragDropBehavior();
            dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
            dragDropBehavior.Attach(PreviewsPanel);
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            // Initialize view model.
            IInitializableViewModel<AddNewVersionDialogOptions> viewModel = DataContext as IInitializableViewModel<AddNewVersionDialogOptions>;
            if (viewModel != null)
            {
                // Skipped without error when the DataContext is not an initializable view model
                // for these options.
                viewModel.Initialize(mOptions);
            }

            // Set focus.
            DescriptionTextBox.Focus();
        }

        private void OnHeaderMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // WPF only allows DragMove while the left button is down, so the button state is
                // checked on every move.
                DragMove();
            }
        }

        private void OnAddVersionButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            // When the dialog was opened with ShowDialog, setting DialogResult closes it, and
            // ShowDialog returns this value.
            DialogResult = true;
        }

        private void OnCancelButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
