using System;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Teamwork;
using Connecter.Teamwork.Serverless;
using Connecter.Teamwork.Serverless.DataAccess;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    public class SharedFolderWorkspaceTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "shared-workspace-tests-" + Guid.NewGuid().ToString("N"));

        public SharedFolderWorkspaceTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void UsersRegisteredInTheSharedFolderAreReadBackAndAClashingNameIsRefused()
        {
            var fileSystem = new FileSystem();
            var users = new TeamworkWorkspaceUsersDataProvider(fileSystem);
            var workspacePath = DirectoryPath.Create(Path.Combine(mRoot, "Team"));
            Directory.CreateDirectory(workspacePath.FullPath);
            var owner = Guid.NewGuid();
            var member = Guid.NewGuid();

            users.AddNew(workspacePath, new ServerlessTeamworkWorkspaceUser(workspacePath, owner, "Anna <lead>", TeamworkWorkspaceUserRights.ReadWrite));
            users.AddNew(workspacePath, new ServerlessTeamworkWorkspaceUser(workspacePath, member, "Ben", TeamworkWorkspaceUserRights.Read));

            Assert.Equal(2, users.GetUsersCount(workspacePath));
            var read = users.GetForApplication(workspacePath, owner);
            Assert.Equal("Anna <lead>", read.UserName);
            Assert.Equal(TeamworkWorkspaceUserRights.ReadWrite, read.UserRights);
            Assert.True(users.ExistsWithUserName(workspacePath, "BEN"));
            Assert.Throws<Exception>(() => users.AddNew(workspacePath, new ServerlessTeamworkWorkspaceUser(workspacePath, Guid.NewGuid(), "ben", TeamworkWorkspaceUserRights.Read)));
            Assert.Throws<Exception>(() => users.AddNew(workspacePath, new ServerlessTeamworkWorkspaceUser(workspacePath, member, "Carl", TeamworkWorkspaceUserRights.Read)));

            // An unreadable file in the users folder is skipped, not counted.
            File.WriteAllText(Path.Combine(workspacePath.GetUsersFolderPath().FullPath, Guid.NewGuid().ToString()), "not a user");
            users.Delete(read);
            Assert.Equal(new[] { member }, users.GetAll(workspacePath).Select(u => u.ApplicationGUID));
        }

        [Fact]
        public void ANewLocalWorkspaceFolderTakesTheNextNumberOnRecordAndALeftoverFolderIsCleared()
        {
            var fileSystem = new FileSystem();
            var localWorkspaces = DirectoryPath.Create(Path.Combine(mRoot, "Local"));
            var connections = new Mock<IWorkspaceConnectionsDataProvider>();
            connections.Setup(c => c.GetAll()).Returns(new TeamworkWorkspaceConnection[0]);

            var first = new GenerateNewLocalWorkspaceFullPathAction(fileSystem, connections.Object, new GenerateNewLocalWorkspaceFullPathActionParams(localWorkspaces)).Execute();

            Assert.Equal(localWorkspaces.GetChildDirectoryPath("1"), first);
            Assert.True(Directory.Exists(localWorkspaces.FullPath));

            connections.Setup(c => c.GetAll()).Returns(new[] { "3", "10", "abc" }.Select(n => new TeamworkWorkspaceConnection { LocalWorkspaceFullPath = Path.Combine(localWorkspaces.FullPath, n) }).ToArray());
            string leftover = Path.Combine(localWorkspaces.FullPath, "11");
            Directory.CreateDirectory(Path.Combine(leftover, "sub"));
            File.WriteAllText(Path.Combine(leftover, "sub", "old.dcdb"), "old");

            var next = new GenerateNewLocalWorkspaceFullPathAction(fileSystem, connections.Object, new GenerateNewLocalWorkspaceFullPathActionParams(localWorkspaces)).Execute();

            Assert.Equal(localWorkspaces.GetChildDirectoryPath("11"), next);
            Assert.False(Directory.Exists(leftover));
        }
    }
}
