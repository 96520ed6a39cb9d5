/*
 * Shared queue for workspace change notifications. Its IsSupported flag tells whether the active
 * workspace was of the HostedTeamwork type when the queue was built.
 */
using JetBrains.Annotations;
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [UsedImplicitly]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWorkspaceNotificationsQueue))]
    internal class WorkspaceNotificationsQueue : CommonNotificationsQueue<IWorkspaceChangeNotification>, IWorkspaceNotificationsQueue
    {
        public bool IsSupported { get; private set; }

        [ImportingConstructor]
        public WorkspaceNotificationsQueue(ISettingsManager settingsManager)
        {
            // Evaluated once here. A missing active workspace gives false, and a later change of
            // workspace does not update the flag.
            this.IsSupported = settingsManager.ActiveWorkspace != null && settingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork;
        }
    }
}
