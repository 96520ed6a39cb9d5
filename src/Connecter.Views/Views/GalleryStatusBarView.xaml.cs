using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The bar below the gallery over GalleryStatusBarViewModel: the items count, the selection and
    /// the last selected item, and the toggle that shows or hides the item details panel.
    /// </summary>
    public partial class GalleryStatusBarView : UserControl
    {
        public GalleryStatusBarView()
        {
            InitializeComponent();
        }
    }
}
