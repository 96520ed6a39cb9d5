using System.Windows.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for PatternPairEntryView.xaml
    /// </summary>
    public partial class PatternPairEntryView : UserControl
    {
        public PatternPairEntryView()
        {
            // Only loads the XAML content, and the view holds no logic.
            this.InitializeComponent();
        }
    }
}
