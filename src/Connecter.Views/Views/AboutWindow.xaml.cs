using System.Windows;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : WindowBase
    {
        /// <summary>
        /// Only loads the XAML; all other behaviour comes from WindowBase.
        /// </summary>
        public AboutWindow()
        {
            this.InitializeComponent();
        }
    }
}
