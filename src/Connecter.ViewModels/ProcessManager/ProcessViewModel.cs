using System;
using System.Threading.Tasks;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ProcessManager
{
    /// <summary>
    /// One background process as the process manager lists it (sorted by name with
    /// ProcessesComparer). Its commands read the process's progress and ask the window, through
    /// the manager's requests, to show its details, its errors or its activity history.
    /// </summary>
    internal class ProcessViewModel : BaseViewModel
    {
        private readonly ProcessManagerViewModel mParent;

        public IBackgroundProcess Process { get; private set; }

        public string Name
        {
            get { return Process.Name; }
        }

        public DelegateCommand ShowDetailsCommand { get; private set; }
        public DelegateCommand ShowErrorsCommand { get; private set; }
        public DelegateCommand ShowActivityHistoryCommand { get; private set; }

        public ProcessViewModel(IBackgroundProcess process, ProcessManagerViewModel parent)
        {
            Process = process;
            mParent = parent;
            ShowDetailsCommand = new DelegateCommand(ShowDetailsCommandAction);
            ShowErrorsCommand = new DelegateCommand(ShowErrorsCommandAction);
            ShowActivityHistoryCommand = new DelegateCommand(ShowActivityHistoryCommandAction);
        }

        private async void ShowDetailsCommandAction()
        {
            try
            {
                var progress = await Process.GetProgressAsync();
                mParent.ShowProcessDetails(new ProcessDetailsViewModel(Process, progress));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing process details");
            }
        }

        private async void ShowErrorsCommandAction()
        {
            try
            {
                var progress = await Process.GetProgressAsync();
                mParent.ShowProcessErrors(new ProcessActivityHistoryViewModel(mParent.MessageDialog, Name, progress.Errors));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing process errors");
            }
        }

        private async void ShowActivityHistoryCommandAction()
        {
            try
            {
                var progress = await Process.GetProgressAsync();
                mParent.ShowProcessActivityHistory(new ProcessActivityHistoryViewModel(mParent.MessageDialog, Name, progress.ActivityHistory));
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing process activity history");
            }
        }
    }
}
