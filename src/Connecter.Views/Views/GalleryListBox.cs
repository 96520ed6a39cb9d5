using System.Windows.Controls;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The gallery's list box. It knows the wrap panel that lays out its items, which the gallery
    /// view hands it once the panel is loaded, so that code working on the list can reach the
    /// panel's rows and columns.
    /// </summary>
    public class GalleryListBox : ListBox
    {
        public BalancedWrapPanel ListBoxPanel { get; set; }

        /// <summary>
        /// Makes the item the start of the next Shift selection. The anchor takes only an item
        /// that has a container, so an item without one leaves it as it is.
        /// </summary>
        public void SetAnchorItem(object item)
        {
            if (ItemContainerGenerator.ContainerFromItem(item) != null)
                AnchorItem = item;
        }
    }
}
