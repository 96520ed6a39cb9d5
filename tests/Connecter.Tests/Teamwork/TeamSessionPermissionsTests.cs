using System;
using Connecter.IO;
using Connecter.Model.Teamwork;
using Connecter.Teamwork;
using Connecter.Teamwork.Serverless;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// In a serverless team session 017's PermissionsManager (the one a team session gets) lets a
    /// read-only member do nothing but the "None" action, and follows a change of their rights.
    /// </summary>
    public class TeamSessionPermissionsTests
    {
        [Fact]
        public void AReadOnlyServerlessMemberIsRefusedUntilGrantedReadWrite()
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
            const string generatePreviews = "a5073a98-d5df-4b76-94c2-8353d4c96f98";

            Assert.False(permissions.HasFullPermissions);
            Assert.True(permissions.HasPermissionsFor("None"));
            Assert.Throws<InsufficientPermissionsWorkspaceAccessException>(() => permissions.VerifyPermissions(generatePreviews));

            member.UserRights = TeamworkWorkspaceUserRights.ReadWrite;

            Assert.Equal(1, changes);
            Assert.True(permissions.HasFullPermissions);
            permissions.VerifyPermissions(generatePreviews);
        }
    }
}
