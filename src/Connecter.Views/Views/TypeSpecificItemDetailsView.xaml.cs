using System.Windows.Controls;

namespace Connecter.Views
{
  // <summary>
  //  TypeSpecificItemDetailsView.xaml's implementation.
  // </summary>
  public partial class TypeSpecificItemDetailsView : UserControl
  {
    #region Constructors

    /// <summary>
    /// Builds the element tree from TypeSpecificItemDetailsView.xaml. There is no other logic here.
    /// </summary>
    public TypeSpecificItemDetailsView()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    #endregion
  }
}
