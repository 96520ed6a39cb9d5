using Connecter.Composition;

namespace Connecter.ViewModels.MainWindow
{
    /// <summary>
    /// View model of the main window, which hosts the main area (its own view model is
    /// MainAreaViewModel). Toggling the window state asks the window, through
    /// <see cref="ToggleWindowStateRequest"/>, to switch between maximised and normal.
    /// </summary>
    [ExportViewModel("MainWindowViewModel")]
    public class MainWindowViewModel : WindowAwareViewModelBase, IMainWindowViewModel
    {
        private readonly ViewModelRequest mToggleWindowStateRequest;

        public MainWindowViewModel()
        {
            mToggleWindowStateRequest = new ViewModelRequest(this);
        }

        public IViewModelRequest ToggleWindowStateRequest
        {
            get { return mToggleWindowStateRequest; }
        }

        public void ToggleWindowState()
        {
            mToggleWindowStateRequest.Raise();
        }
    }
}
