using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    ///     Interaction logic for VersionControlVersionHistoryWindow.xaml
    /// </summary>
    public partial class VersionControlVersionHistoryWindow : WindowBase
    {
        public IBaseItem Item { get; private set; }

        /// <summary>
        /// The view model is initialized right after InitializeComponent, so it depends on the
        /// DataContext set by the XAML; Item is kept so the presenter can find it on close.
        /// </summary>
        public VersionControlVersionHistoryWindow(IBaseItem item)
        {
            InitializeComponent();
            IInitializableViewModel<IBaseItem> viewModel = DataContext as IInitializableViewModel<IBaseItem>;
            viewModel?.Initialize(item);
            Item = item;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A left press anywhere not handled by a child drags the window; DragMove requires the
            // left button to be down.
            DragMove();
        }

        /// <summary>
        /// A row's thumbnail, review status, content status and variants count load once its view
        /// is loaded (the row view model's IsViewLoaded); Variants is enabled by that count.
        /// </summary>
        private void OnVersionsDataGridLoadingRowEventHandler(object sender, DataGridRowEventArgs e)
        {
            var version = e.Row.Item as IVirtualizedDataGridRowViewModel;
            if (version != null)
            {
                version.IsViewLoaded = true;
            }
        }
    }
}
