using Connecter.Extensibility;

namespace Connecter.ViewModels
{
    /// <summary>
    /// View model of the details of one background process, shown by the process manager.
    /// </summary>
    public interface IProcessDetailsViewModel
    {
        string Name { get; }
        string Description { get; }
        BackgroundProcessStartupType StartupType { get; }
        BackgroundProcessStatus Status { get; }
        string Message { get; }
    }
}
