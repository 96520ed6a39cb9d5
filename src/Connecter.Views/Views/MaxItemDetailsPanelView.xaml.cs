using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  MaxItemDetailsPanelView.xaml's implementation.
  // </summary>
  public partial class MaxItemDetailsPanelView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from MaxItemDetailsPanelView.xaml. There is no other logic here.
    /// </summary>
    public MaxItemDetailsPanelView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
