using System.Windows.Controls;

namespace Connecter.Views
{
  /// <summary>
  /// Interaction logic for RepositoriesPanelHeaderView.xaml
  /// </summary>
  public partial class RepositoriesPanelHeaderView : UserControl
  {
    /// <summary>
    /// Only initializes the XAML; the header has no logic of its own.
    /// </summary>
    public RepositoriesPanelHeaderView()
    {
      InitializeComponent();
    }
  }
}
