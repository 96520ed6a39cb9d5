using System.Windows.Controls;
using System.Windows.Input;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The store products of the products panel (WebProductsViewModel), each as a WebProductView;
    /// selecting one makes it the current web product. Tells the view model when the mouse is
    /// over the products (its Ctrl+F starts a products search then).
    /// </summary>
    public partial class WebProductsView : UserControl
    {
        public WebProductsView()
        {
            InitializeComponent();
        }

        void OnMouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            var viewModel = DataContext as IWebProductsViewModel;
            if (viewModel != null)
                viewModel.IsMouseOver = true;
        }

        void OnMouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            var viewModel = DataContext as IWebProductsViewModel;
            if (viewModel != null)
                viewModel.IsMouseOver = false;
        }
    }
}
