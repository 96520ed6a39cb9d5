using System.Windows;
using Connecter.Composition;

namespace Connecter.ViewModels.MainWindow
{
    /// <summary>
    /// View model of the main window, which hosts the main area (whose own view model is
    /// MainAreaViewModel). Toggling the window state switches the application's main window
    /// between maximised and normal.
    /// </summary>
    [ExportViewModel("MainWindowViewModel")]
    public class MainWindowViewModel : BaseViewModel, IMainWindowViewModel
    {
        public void ToggleWindowState()
        {
            var window = Application.Current.MainWindow;
            if (window == null)
            {
                return;
            }

            window.WindowState = window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }
}
