using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for PreferencesView.xaml
    /// </summary>
    public partial class PreferencesView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; it has no code-behind logic.
        /// </summary>
        public PreferencesView()
        {
            InitializeComponent();
        }
    }
}
