using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  ItemTagsDetailsView.xaml's implementation.
  // </summary>
  public partial class ItemTagsDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from ItemTagsDetailsView.xaml. There is no other logic here.
    /// </summary>
    public ItemTagsDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
