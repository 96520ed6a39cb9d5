/*
 * Code-behind for the general settings view; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    public partial class ApplicationSettingsGeneralView : UserControl
    {
        public ApplicationSettingsGeneralView()
        {
            this.InitializeComponent();
        }
    }
}
