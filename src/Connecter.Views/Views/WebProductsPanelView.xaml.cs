using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The store's products panel (WebProductsPanelViewModel): the categories drop-down
    /// (WebCategoriesTreeView) over the products (WebProductsView).
    /// </summary>
    public partial class WebProductsPanelView : UserControl
    {
        public WebProductsPanelView()
        {
            InitializeComponent();
        }
    }
}
