using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; it has no code-behind logic.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
