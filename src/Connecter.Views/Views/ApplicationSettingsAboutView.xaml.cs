/*
 * Code-behind for the about settings view; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    public partial class ApplicationSettingsAboutView : UserControl
    {
        public ApplicationSettingsAboutView()
        {
            this.InitializeComponent();
        }
    }
}
