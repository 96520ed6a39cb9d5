/*
 * Closes the window when its DataContext, if it implements ICloseRequestViewModel, raises its
 * close request; the hook is attached in the load handler.
 */
using System.Windows;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Components.WhatsNew
{
    /// <summary>
    /// Interaction logic for WhatsNewWindow.xaml
    /// </summary>
    public partial class WhatsNewWindow : ChromelessWindow
    {
        public WhatsNewWindow()
        {
            InitializeComponent();
        }

        void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // A null DataContext, or one of any other type, leaves the window with no close hook.
            var vm = this.DataContext as ICloseRequestViewModel;
            
            if (vm != null)
            {
                vm.CloseRequest.Raised += (_o, _e) => this.Close();
            }
        }
    }
}
