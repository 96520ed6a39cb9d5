using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  ItemFileDetailsView.xaml's implementation.
  // </summary>
  public partial class ItemFileDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from ItemFileDetailsView.xaml. There is no other logic here.
    /// </summary>
    public ItemFileDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
