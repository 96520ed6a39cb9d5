using Connecter.Extensibility;

namespace Connecter.ViewModels.ProcessManager
{
    /// <summary>
    /// The details of one process as they stood when the user asked for them: its own name,
    /// description and startup type, and the status and message of its progress.
    /// </summary>
    internal class ProcessDetailsViewModel : BaseViewModel, IProcessDetailsViewModel
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public BackgroundProcessStartupType StartupType { get; private set; }
        public BackgroundProcessStatus Status { get; private set; }
        public string Message { get; private set; }

        public ProcessDetailsViewModel(IBackgroundProcess process, BackgroundProcessProgress progress)
        {
            Name = process.Name;
            Description = process.Description;
            StartupType = process.StartupType;
            Status = progress.Status;
            Message = progress.Message;
        }
    }
}
