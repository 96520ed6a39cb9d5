using System;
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
    /// In a serverless team session 017's PermissionsManager (the one a team session gets) lets a
    /// read-only member do nothing but the "None" action, and follows a change of their rights.
    /// </summary>
    public class TeamSessionPermissionsTests
    {
        private readonly ServerlessTeamworkWorkspaceUser mMember = new ServerlessTeamworkWorkspaceUser(DirectoryPath.Create("/tmp/Team"), Guid.NewGuid(), "Ben", TeamworkWorkspaceUserRights.Read);
        private readonly TeamworkModuleState mState = new TeamworkModuleState(null);
        private readonly PermissionsManager mPermissions;
        private int mChanges;

        public TeamSessionPermissionsTests()
        {
            var workspace = new Mock<IServerlessTeamworkWorkspace>();
            workspace.Setup(w => w.WorkspaceType).Returns(WorkspaceType.Teamwork);
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ActiveWorkspace).Returns(workspace.Object);
            mState.Initialize(mMember, workspace.Object, null);
            mPermissions = new PermissionsManager(settings.Object, mState);
            mPermissions.PermissionsChanged += (s, e) => mChanges++;
        }

        [Fact]
        public void AReadOnlyServerlessMemberIsRefusedUntilGrantedReadWrite()
        {
            const string generatePreviews = "a5073a98-d5df-4b76-94c2-8353d4c96f98";

            Assert.False(mPermissions.HasFullPermissions);
            Assert.True(mPermissions.HasPermissionsFor("None"));
            Assert.Throws<InsufficientPermissionsWorkspaceAccessException>(() => mPermissions.VerifyPermissions(generatePreviews));

            mMember.UserRights = TeamworkWorkspaceUserRights.ReadWrite;

            Assert.Equal(1, mChanges);
            Assert.True(mPermissions.HasFullPermissions);
            mPermissions.VerifyPermissions(generatePreviews);
        }

        /// <summary>
        /// A read-only member may change folder colours only while they are kept locally; when the
        /// route configurator moves colours to the shared store, the permissions manager of the
        /// session tells its listeners (the colour commands refresh on PermissionsChanged).
        /// </summary>
        [Fact]
        public void MovingFolderColoursToTheSharedStoreTakesTheColourPermissionFromAReadOnlyMemberAndSaysSo()
        {
            const string changeFolderColours = "b8e86f7d-23ba-4b05-8f5e-a26a8ed619c5";

            Assert.True(mPermissions.HasPermissionsFor(changeFolderColours));

            mState.RepositoryAttributesRoute = mState.RepositoryAttributesRoute.RouteToSharedAttributes(RepositoryAttributeKeys.Color);

            Assert.False(mPermissions.HasPermissionsFor(changeFolderColours));
            Assert.Equal(1, mChanges);
        }
    }
}
