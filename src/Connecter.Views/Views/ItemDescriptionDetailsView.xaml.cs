using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  ItemDescriptionDetailsView.xaml's implementation.
  // </summary>
  public partial class ItemDescriptionDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from ItemDescriptionDetailsView.xaml. There is no other logic here.
    /// </summary>
    public ItemDescriptionDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
