using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for MainAreaTitlebarView.xaml
    /// </summary>
    public partial class MainAreaTitlebarView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML; named elements are null before it runs.
        /// </summary>
        public MainAreaTitlebarView()
        {
            InitializeComponent();
        }
    }
}
