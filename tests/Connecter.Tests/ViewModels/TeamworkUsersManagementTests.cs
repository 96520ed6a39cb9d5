using Connecter.Teamwork;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// A row of the workspace members list shows write access only for a member with read-write
    /// rights; a freshly synced row has no pending edits.
    /// </summary>
    public class TeamworkUsersManagementTests
    {
        [Theory]
        [InlineData(TeamworkWorkspaceUserRights.Read, false)]
        [InlineData(TeamworkWorkspaceUserRights.ReadWrite, true)]
        public void MemberRowShowsWriteAccessOnlyForReadWriteRights(TeamworkWorkspaceUserRights rights, bool expected)
        {
            var user = new Mock<IServerlessTeamworkWorkspaceUser>();
            user.Setup(u => u.UserRights).Returns(rights);

            var row = new TeamworkWorkspaceUserViewModel(null, user.Object, null, null, null, false);

            Assert.Equal(expected, row.HasWriteAccess);
            Assert.False(row.HasUpdates);
        }
    }
}
