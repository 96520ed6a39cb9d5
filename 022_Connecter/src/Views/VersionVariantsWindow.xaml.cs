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
    }
}
