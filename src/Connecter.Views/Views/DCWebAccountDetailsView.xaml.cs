/*
 * Supplies the XAML content for a web account details control; its behavior comes from
 * WebAccountDetailsControl.
 */
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for DCWebAccountDetailsView.xaml
    /// </summary>
    public partial class DCWebAccountDetailsView : WebAccountDetailsControl
    {
        public DCWebAccountDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
