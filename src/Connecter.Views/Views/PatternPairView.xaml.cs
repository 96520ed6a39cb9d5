using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for PatternPairView.xaml
    /// </summary>
    public partial class PatternPairView : UserControl
    {
        public PatternPairView()
        {
            // Only loads the XAML content, and the view holds no logic.
            this.InitializeComponent();
        }
    }
}
