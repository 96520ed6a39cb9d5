using System.Windows;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Lists the preview studios offered on the web for download, over
    /// GetPreviewStudiosFromWebViewModel (which WindowBase initializes once loaded).
    /// </summary>
    public partial class GetPreviewStudiosFromWebWindow : WindowBase
    {
        public GetPreviewStudiosFromWebWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A studio's picture (and its downloaded status) loads once its view is loaded (the row
        /// view model's IsViewLoaded).
        /// </summary>
        private void OnStudioItemLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var studio = ((FrameworkElement)sender).DataContext as IVirtualizedDataGridRowViewModel;
            if (studio != null)
                studio.IsViewLoaded = true;
        }
    }
}
