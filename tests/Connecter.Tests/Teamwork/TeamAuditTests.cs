using System;
using System.Threading;
using Connecter.Model;
using Connecter.Teamwork;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Jobs of a shared-folder team session checked by the audit.
    /// </summary>
    public class TeamAuditTests
    {
        /// <summary>
        /// A custom icons package installed by another member of a hosted workspace (the only kind
        /// whose database keeps custom icons) reaches this instance as a workspace event, and the
        /// icons provider is told to reload.
        /// </summary>
        [Fact]
        public void APackageInstalledByAnotherMemberOfAHostedWorkspaceReloadsTheCustomIcons()
        {
            var workspace = new Mock<IHostedTeamworkWorkspace>();
            workspace.Setup(w => w.WorkspaceType).Returns(WorkspaceType.HostedTeamwork);
            var state = new TeamworkModuleState(null);
            state.Initialize(null, workspace.Object, null);
            var installed = new ManualResetEventSlim();
            Action<CustomIconsPackageInstalled> onInstalled = e => installed.Set();
            MessageBus.RegisterEventHandler(onInstalled);
            try
            {
                new CommonSynchronizer(state).HandleEventAsync(new WorkspaceEventData(WorkspaceEventOriginator.User(2, "Anna"), false,
                    new CustomIconsPackageInstalledWorkspaceEvent { Guid = Guid.NewGuid().ToString(), Name = "Plants", Version = "1.0.0" })).Wait();

                Assert.True(installed.Wait(5000));
            }
            finally
            {
                MessageBus.UnregisterEventHandler(onInstalled);
            }
        }
    }
}
