using System.Windows.Controls;

namespace Connecter.Views
{
  /// <summary>
  /// Interaction logic for RepositoriesPanelHeaderView.xaml
  /// </summary>
  public partial class RepositoriesPanelHeaderView : UserControl
  {
    /// <summary>
    /// Only initializes the XAML; the add-folder command is the header view model's.
    /// </summary>
    public RepositoriesPanelHeaderView()
    {
      InitializeComponent();
    }
  }
}
