using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components.ProcessManager;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Opens the process manager window, modeless and owned by the main window; while it is open,
    /// showing it again brings the same window to the front.
    /// </summary>
    [Export(typeof(IProcessManagerPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProcessManagerPresenterService : DispatcherObjectBase<IProcessManagerPresenterService>, IProcessManagerPresenterService
    {
        private ProcessManagerWindow mWindow;

        [ImportingConstructor]
        public ProcessManagerPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        public void Show()
        {
            if (mWindow != null)
            {
                mWindow.Activate();
                return;
            }

            mWindow = new ProcessManagerWindow();
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != mWindow)
                mWindow.Owner = owner;

            mWindow.Closed += (o, e) => mWindow = null;
            mWindow.Show();
        }
    }
}
