using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for IconSelectorView.xaml
    /// </summary>
    public partial class IconSelectorView : UserControl
    {
        /// <summary>
        /// Only initializes the XAML; creating the view creates the icon selector view model, which
        /// then handles every SelectIconMessage.
        /// </summary>
        public IconSelectorView()
        {
            InitializeComponent();
        }
    }
}
