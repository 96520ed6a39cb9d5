using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  ItemDetailsView.xaml's implementation.
  // </summary>
  public partial class ItemDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from ItemDetailsView.xaml. There is no other logic here.
    /// </summary>
    public ItemDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
