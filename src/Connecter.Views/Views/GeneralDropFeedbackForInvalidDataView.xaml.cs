using System.Windows.Controls;

namespace Connecter.Views
{
  /// <summary>
  /// Drag feedback shown while the dragged data cannot be dropped on the element below.
  /// </summary>
  public partial class GeneralDropFeedbackForInvalidDataView : UserControl
  {
    public GeneralDropFeedbackForInvalidDataView()
    {
      InitializeComponent();
    }
  }
}
