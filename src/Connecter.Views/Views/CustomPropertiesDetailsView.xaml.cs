using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  CustomPropertiesDetailsView.xaml's implementation.
  // </summary>
  public partial class CustomPropertiesDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from CustomPropertiesDetailsView.xaml. There is no other logic here.
    /// </summary>
    public CustomPropertiesDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
