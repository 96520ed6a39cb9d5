/*
 * Contract for a long-running process. It extends INotifyPropertyChanged so views can bind to its
 * name, message, status, error count and capability flags. Failures surface through ErrorsOccurred
 * and GetErrors, and Start, Stop and ChangeStartupType control it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Extensibility
{
    public interface IBackgroundProcess : INotifyPropertyChanged
    {
        string Name { get; }
        string Description { get; }
		string Message { get; }
        BackgroundProcessStatus Status { get; }
        int ErrorsCount { get; }
        bool CanChangeStartupType { get; }
        BackgroundProcessStartupType StartupType { get; }
        bool CanStart { get; }
        bool CanStop { get; }
        event System.EventHandler ErrorsOccurred;
        void Start();
        void Stop();
		IEnumerable<string> GetErrors();
        void ChangeStartupType(BackgroundProcessStartupType startupType);
    }
}
