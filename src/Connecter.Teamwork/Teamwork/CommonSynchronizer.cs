/*
 * Forwards custom icon package install and uninstall workspace events to the message bus as
 * CustomIconsPackageInstalled or CustomIconsPackageUninstalled messages, but only while the active
 * workspace is hosted teamwork. MEF exports it as a workspace events handler, with a new instance
 * for each import, and injects the module state, which is read on every event to check the
 * workspace type. Unobserved events get a completed task and nothing else.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Teamwork;

namespace Connecter.Teamwork
{
    [Export(typeof(IWorkspaceEventsHandler))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CommonSynchronizer : WorkspaceEventsHandlerBase
    {
        public override string ID => "CommonSynchronizer";

        private readonly ITeamworkModuleState mTeamworkModuleState;

        [ImportingConstructor]
        public CommonSynchronizer(ITeamworkModuleState teamworkModuleState)
        {
            mTeamworkModuleState = teamworkModuleState;
        }

        /// <summary>
        /// Only the two icon event types are matched; any other event falls through both branches
        /// and the method completes with nothing published.
        /// </summary>
        public override async Task HandleEventAsync(WorkspaceEventData eventData)
        {
            var evnt = eventData.Event;
            // Events of both icon kinds in non-hosted workspaces are dropped without publishing
            // anything (custom icons live in the hosted workspace's database).
            if (evnt is CustomIconsPackageInstalledWorkspaceEvent
                && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                MessageBus.PublishEventAsync(new CustomIconsPackageInstalled());
            }
            else if (evnt is CustomIconsPackageUninstalledWorkspaceEvent
                && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                MessageBus.PublishEventAsync(new CustomIconsPackageUninstalled());
            }
        }
        public override Task HandleUnobservedEventAsync(IWorkspaceEvent evnt)
        {
            // Completes at once; the Task<bool> is returned as a plain Task, so its true result is
            // never read through this signature.
            return Task.FromResult(true);
        }
    }

}
