using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  ItemMiscDataDetailsView.xaml's implementation.
  // </summary>
  public partial class ItemMiscDataDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from ItemMiscDataDetailsView.xaml. There is no other logic here.
    /// </summary>
    public ItemMiscDataDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
