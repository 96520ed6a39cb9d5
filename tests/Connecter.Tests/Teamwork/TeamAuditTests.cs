using System;
using System.Threading;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Teamwork;
using Connecter.Teamwork;
using Connecter.Teamwork.Serverless;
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
        /// A read-only member may change folder colours only while they are kept locally; when the
        /// route configurator moves colours to the shared store, the permissions manager of the
        /// session tells its listeners (the colour commands refresh on PermissionsChanged).
        /// </summary>
        [Fact]
        public void MovingFolderColoursToTheSharedStoreTakesTheColourPermissionFromAReadOnlyMemberAndSaysSo()
        {
            var workspace = new Mock<IServerlessTeamworkWorkspace>();
            workspace.Setup(w => w.WorkspaceType).Returns(WorkspaceType.Teamwork);
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ActiveWorkspace).Returns(workspace.Object);
            var member = new ServerlessTeamworkWorkspaceUser(DirectoryPath.Create("/tmp/Team"), Guid.NewGuid(), "Ben", TeamworkWorkspaceUserRights.Read);
            var state = new TeamworkModuleState(null);
            state.Initialize(member, workspace.Object, null);
            var permissions = new PermissionsManager(settings.Object, state);
            var changes = 0;
            permissions.PermissionsChanged += (s, e) => changes++;
            const string changeFolderColours = "b8e86f7d-23ba-4b05-8f5e-a26a8ed619c5";

            Assert.True(permissions.HasPermissionsFor(changeFolderColours));

            state.RepositoryAttributesRoute = state.RepositoryAttributesRoute.RouteToSharedAttributes(RepositoryAttributeKeys.Color);

            Assert.False(permissions.HasPermissionsFor(changeFolderColours));
            Assert.Equal(1, changes);
        }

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
