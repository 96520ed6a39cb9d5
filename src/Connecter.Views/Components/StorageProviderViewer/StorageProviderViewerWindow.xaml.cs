using System.Windows;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// The developers' storage provider browser, over StorageProviderViewerViewModel (which loads
    /// the root folder when the window has loaded: WindowBase initializes it).
    /// </summary>
    public partial class StorageProviderViewerWindow : WindowBase
    {
        public StorageProviderViewerWindow()
        {
            InitializeComponent();
        }

        private void OnCloseButtonClickedEventHandler(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
