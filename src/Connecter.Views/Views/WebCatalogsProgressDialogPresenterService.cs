/*
 * Opens the web catalogs progress window without blocking, owned by the application's main window,
 * centered on screen and left out of the taskbar. Each Show call creates a new window.
 */
using System.ComponentModel.Composition;
using System.Windows;

using Connecter.Components.WebCatalogsEventsDispatcher;

namespace Connecter.Views
{
    [Export(typeof(IWebCatalogsProgressDialogPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WebCatalogsProgressDialogPresenterService : IWebCatalogsProgressDialogPresenterService
    {
        public void Show()
        {
            var webCatalogsProgressDialog = new WebCatalogsProgressWindow()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            webCatalogsProgressDialog.Show();
        }
    }
}
