using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for DynamicSubsetsView.xaml
    /// </summary>
    public partial class DynamicSubsetsView : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public DynamicSubsetsView()
        {
            // Loads the XAML.
            InitializeComponent();
        }
    }
}
