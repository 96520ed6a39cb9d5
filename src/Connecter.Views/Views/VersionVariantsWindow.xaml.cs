using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;
using Connecter.UI.Items;

namespace Connecter.Views
{
    /// <summary>
    ///     Interaction logic for VersionVariantsWindow.xaml
    /// </summary>
    public partial class VersionVariantsWindow : WindowBase
    {
        public VersionVariantsWindow(ShowVersionVariantsOptions options)
        {
            InitializeComponent();

            // Options reach the view model only if the XAML-set DataContext is initializable;
            // otherwise they are dropped.
            IInitializableViewModel<ShowVersionVariantsOptions> viewModel = DataContext as IInitializableViewModel<ShowVersionVariantsOptions>;
            if (viewModel != null)
            {
                viewModel.Initialize(options);
            }
        }

        /// <summary>
        /// A left press on the window body drags it, since the window is moved by hand rather than
        /// by a system title bar.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        /// <summary>
        /// The version's thumbnail loads once its view is loaded (its IsViewLoaded); the version
        /// reaches the image when the view model has loaded it.
        /// </summary>
        private void OnVersionImageDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            var version = e.NewValue as IVirtualizedDataGridRowViewModel;
            if (version != null)
            {
                version.IsViewLoaded = true;
            }
        }

        /// <summary>
        /// A row's thumbnail and review status load once its view is loaded (the row view model's
        /// IsViewLoaded).
        /// </summary>
        private void OnVariantsDataGridLoadingRowEventHandler(object sender, DataGridRowEventArgs e)
        {
            var variant = e.Row.Item as IVirtualizedDataGridRowViewModel;
            if (variant != null)
            {
                variant.IsViewLoaded = true;
            }
        }
    }
}
