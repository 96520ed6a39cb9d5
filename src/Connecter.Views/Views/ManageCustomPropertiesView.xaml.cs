/*
 * WPF user control whose code-behind only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    public partial class ManageCustomPropertiesView : UserControl
    {
        public ManageCustomPropertiesView()
        {
            // Builds the control from its XAML; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
