/*
 * Code-behind for the normal settings view; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    public partial class ApplicationSettingsNormalView : UserControl
    {
        public ApplicationSettingsNormalView()
        {
            this.InitializeComponent();
        }
    }
}
