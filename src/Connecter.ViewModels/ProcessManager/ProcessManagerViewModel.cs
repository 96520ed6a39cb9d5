using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.Services;
using sybelio;

namespace Connecter.ViewModels.ProcessManager
{
    /// <summary>
    /// View model of the process manager window (written from ProcessManagerWindow and its XAML):
    /// lists the background processes of IBackgroundProcessesManager by name and follows its
    /// registrations until the window disposes it. NonShared, so each window gets its own.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ProcessManagerViewModel")]
    internal class ProcessManagerViewModel : BaseViewModel, IProcessManagerViewModel
    {
        private readonly IBackgroundProcessesManager mProcessesManager;
        private readonly IDispatcherService mDispatcher;
        private readonly IMessageDialog mMessageDialog;
        private readonly ProcessesComparer mComparer = new ProcessesComparer();
        private readonly ViewModelRequest<IProcessDetailsViewModel> mShowProcessDetailsRequest;
        private readonly ViewModelRequest<IProcessActivityHistoryViewModel> mShowProcessErrorsRequest;
        private readonly ViewModelRequest<IProcessActivityHistoryViewModel> mShowProcessActivityHistroryRequest;

        public ObservableCollection<ProcessViewModel> Processes { get; private set; }

        public IViewModelRequest<IProcessDetailsViewModel> ShowProcessDetailsRequest
        {
            get { return mShowProcessDetailsRequest; }
        }

        public IViewModelRequest<IProcessActivityHistoryViewModel> ShowProcessErrorsRequest
        {
            get { return mShowProcessErrorsRequest; }
        }

        public IViewModelRequest<IProcessActivityHistoryViewModel> ShowProcessActivityHistroryRequest
        {
            get { return mShowProcessActivityHistroryRequest; }
        }

        internal IMessageDialog MessageDialog
        {
            get { return mMessageDialog; }
        }

        [ImportingConstructor]
        public ProcessManagerViewModel(IBackgroundProcessesManager processesManager, IDispatcherService dispatcher, IMessageDialog messageDialog)
        {
            mProcessesManager = processesManager;
            mDispatcher = dispatcher;
            mMessageDialog = messageDialog;
            mShowProcessDetailsRequest = new ViewModelRequest<IProcessDetailsViewModel>(this);
            mShowProcessErrorsRequest = new ViewModelRequest<IProcessActivityHistoryViewModel>(this);
            mShowProcessActivityHistroryRequest = new ViewModelRequest<IProcessActivityHistoryViewModel>(this);
            Processes = new ObservableCollection<ProcessViewModel>();

            // Hooked before the snapshot is read, so a process registered in between is not
            // missed; AddProcess skips one already listed.
            mProcessesManager.ProcessRegistered += OnProcessRegistered;
            mProcessesManager.ProcessUnregistered += OnProcessUnregistered;
            foreach (var process in mProcessesManager.Processes)
                AddProcess(process);
        }

        public void Dispose()
        {
            mProcessesManager.ProcessRegistered -= OnProcessRegistered;
            mProcessesManager.ProcessUnregistered -= OnProcessUnregistered;
        }

        internal void ShowProcessDetails(IProcessDetailsViewModel detailsViewModel)
        {
            mShowProcessDetailsRequest.Raise(detailsViewModel);
        }

        internal void ShowProcessErrors(IProcessActivityHistoryViewModel errorsViewModel)
        {
            mShowProcessErrorsRequest.Raise(errorsViewModel);
        }

        internal void ShowProcessActivityHistory(IProcessActivityHistoryViewModel activityHistoryViewModel)
        {
            mShowProcessActivityHistroryRequest.Raise(activityHistoryViewModel);
        }

        // The manager raises its events on the registering thread (under its lock), so the list
        // bound to the window is changed on the dispatcher without waiting there.
        private void OnProcessRegistered(object sender, SingleValueEventArgs<IBackgroundProcess> e)
        {
            var process = e.Value;
            mDispatcher.BeginInvoke(() => AddProcess(process));
        }

        private void OnProcessUnregistered(object sender, SingleValueEventArgs<IBackgroundProcess> e)
        {
            var process = e.Value;
            mDispatcher.BeginInvoke(() => RemoveProcess(process));
        }

        /// <summary>
        /// Inserts the process where ProcessesComparer puts it, so the list stays sorted by name.
        /// </summary>
        private void AddProcess(IBackgroundProcess process)
        {
            if (Processes.Any(p => p.Process == process))
                return;

            var processViewModel = new ProcessViewModel(process, this);
            var index = 0;
            while (index < Processes.Count && mComparer.Compare(Processes[index], processViewModel) <= 0)
                index++;
            Processes.Insert(index, processViewModel);
        }

        private void RemoveProcess(IBackgroundProcess process)
        {
            var processViewModel = Processes.FirstOrDefault(p => p.Process == process);
            if (processViewModel != null)
                Processes.Remove(processViewModel);
        }
    }
}
