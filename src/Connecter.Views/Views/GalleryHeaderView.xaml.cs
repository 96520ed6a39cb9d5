using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The row above the gallery over GalleryHeaderViewModel: back, forward and up, the breadcrumb
    /// of the current items, refresh, files in subfolders and intersect tags; below it the item
    /// filters, the text filter, the metadata filters, the sorters, the stacking options and the
    /// items drop-down, each over its own view model.
    /// </summary>
    public partial class GalleryHeaderView : UserControl
    {
        public GalleryHeaderView()
        {
            InitializeComponent();
        }
    }
}
