using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A long-running job that the user can start, stop and watch; CanStart and CanStop gate the
    /// matching commands.
    /// </summary>
    public interface IBackgroundProcess
    {
        String Name { get; }

        String Description { get; }

        BackgroundProcessStartupType StartupType { get; }

        Boolean CanChangeStartupType { get; }

        Boolean CanStart { get; }

        Boolean CanStop { get; }

        event EventHandler ProgressChanged;

        /// <summary>
        /// Raised when CanStart or CanStop changes, so UI bound to them can refresh.
        /// </summary>
        event EventHandler CanStartStopChanged;

        /// <summary>
        /// Only meaningful while CanChangeStartupType is true.
        /// </summary>
        Task ChangeStartupTypeAsync(BackgroundProcessStartupType startupType);

        Task StartAsync();

        Task StopAsync();

        Task<BackgroundProcessProgress> GetProgressAsync();

        Task<IEnumerable<IBackgroundProcessCommand>> GetCommandsAsync();
    }
}
