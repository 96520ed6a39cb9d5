using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The store categories drop-down of the products panel (WebCategoriesTreeViewModel): all
    /// products, the sample products, or one category of the tree; a click on a category runs as
    /// one atomic selection (TreeViewSelection), which is when the view model takes it.
    /// </summary>
    public partial class WebCategoriesTreeView : UserControl
    {
        public WebCategoriesTreeView()
        {
            InitializeComponent();
        }
    }
}
