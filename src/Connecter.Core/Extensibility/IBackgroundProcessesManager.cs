using System.Collections.Generic;
using sybelio;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Registry of background processes; the events let observers follow the Processes list.
    /// </summary>
    public interface IBackgroundProcessesManager
    {
        IEnumerable<IBackgroundProcess> Processes { get; }

        event SingleValueArgsEventHandler<IBackgroundProcess> ProcessRegistered;

        event SingleValueArgsEventHandler<IBackgroundProcess> ProcessUnregistered;

        void RegisterProcess(IBackgroundProcess process);

        void UnregisterProcess(IBackgroundProcess process);
    }
}
