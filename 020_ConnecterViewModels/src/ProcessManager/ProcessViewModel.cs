using Connecter.Extensibility;

namespace Connecter.ViewModels.ProcessManager
{
    /// <summary>
    /// One background process as the process manager lists it (sorted by name with
    /// ProcessesComparer).
    /// </summary>
    internal class ProcessViewModel : BaseViewModel
    {
        public IBackgroundProcess Process { get; private set; }

        public string Name
        {
            get { return Process.Name; }
        }

        public ProcessViewModel(IBackgroundProcess process)
        {
            Process = process;
        }
    }
}
