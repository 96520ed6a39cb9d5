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
            // Loads the XAML. The markup declares no content, so the control shows nothing.
            InitializeComponent();
        }
    }
}
