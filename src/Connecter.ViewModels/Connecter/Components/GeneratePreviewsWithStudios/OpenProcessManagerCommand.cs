using Connecter.Components.ProcessManager;
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// This view model command handles opening process manager from Preview/Studio generation queue
    /// </summary>
    internal class OpenProcessManagerCommand : ViewModelCommand
    {
        readonly IProcessManagerPresenterService mPresenter;

        public OpenProcessManagerCommand(IProcessManagerPresenterService presenter)
            : base("PROCESS MANAGER", true)
        {
            mPresenter = presenter;
            IconConfiguration = new IconConfiguration("SettingsIconGeometry");
        }

        protected override void Execute()
        {
            // Not awaited; the command returns at once and does not observe the result of showing
            // the manager.
            mPresenter.ShowAsync();
        }
    }
}
