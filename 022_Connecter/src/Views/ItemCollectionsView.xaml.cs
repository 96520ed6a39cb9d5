using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for ItemCollectionsView.xaml
    /// </summary>
    public partial class ItemCollectionsView : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ItemCollectionsView()
        {
            // Loads the XAML.
            InitializeComponent();
        }
    }
}
