/*
 * Holds background processes: RegisterProcess adds one, and Processes enumerates them.
 */
using System.Collections.Generic;

namespace Connecter.Extensibility
{
    public interface IBackgroundProcessesManager
    {
        IEnumerable<IBackgroundProcess> Processes { get; }
        void RegisterProcess(IBackgroundProcess process);
    }
}
