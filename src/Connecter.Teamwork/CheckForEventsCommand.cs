/*
 * Gives the user a manual "Check for changes" command that asks the hosted events monitor to fetch
 * and dispatch new workspace events now. The command shows as disabled while that monitor is
 * already dispatching.
 */
using Connecter.Extensibility;
using Connecter.Model;

namespace Connecter.Teamwork
{
    internal class CheckForEventsCommand : BackgroundProcessCommandBase
    {
        #region Construction

        public CheckForEventsCommand(HostedWorkspaceEventsMonitor monitor)
        {
            this.mMonitor = monitor;
        }

        #endregion

        #region Methods

        public override CommandStatus GetStatus()
        {
            // The flag is read again on every status query, so the command turns enabled again
            // once the current dispatch pass ends.
            return this.mMonitor.IsDispatchingEvents ? CommandStatus.Disabled(Title) : CommandStatus.Enabled(Title);
        }

        public override void Execute()
        {
            // The returned task is not awaited, so Execute returns before the check finishes.
            this.mMonitor.CheckForEventsAsync();
        }

        #endregion

        #region Data members

        private readonly HostedWorkspaceEventsMonitor mMonitor;
        private const string Title = "Check for changes";

        #endregion
    }
}
