using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.Teamwork.Serverless;
using Connecter.Teamwork.Serverless.DataAccess;
using Connecter.ViewModels;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The users window of a shared-folder workspace (Workspaces -> a shared workspace -> Users):
    /// a row's changed write access is saved through the serverless manager with the workspace
    /// password the window holds.
    /// </summary>
    public class SharedFolderUsersWindowTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "shared-users-window-tests-" + Guid.NewGuid().ToString("N"));

        public SharedFolderUsersWindowTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        /// <summary>
        /// The workspace password (its database is read through Entity Framework, Windows only).
        /// </summary>
        private class Password : IWorkspaceMetadataProvider
        {
            public bool HasPassword(DirectoryPath workspacePath) => true;
            public bool CheckPassword(DirectoryPath workspacePath, string workspacePassword) => workspacePassword == "s3cret";
            public void SetPassword(DirectoryPath workspacePath, string workspacePassword) => throw new NotSupportedException();
            public bool TryGetVersion(DirectoryPath workspacePath, out long version) => throw new NotSupportedException();
            public void SetVersion(DirectoryPath workspacePath, long version) => throw new NotSupportedException();
            public bool TryGetGuid(DirectoryPath workspacePath, out Guid workspaceGuid) => throw new NotSupportedException();
            public void SetGuid(DirectoryPath workspacePath, Guid workspaceGuid) => throw new NotSupportedException();
            public bool HasMaxUsersLimit(DirectoryPath workspacePath) => throw new NotSupportedException();
            public MaxUsersLimitResult GetMaxUsersLimit(DirectoryPath workspacePath) => throw new NotSupportedException();
            public void SetMaxUsersCount(DirectoryPath workspacePath) => throw new NotSupportedException();
            public void RemoveMaxUsersLimit(DirectoryPath workspacePath) => throw new NotSupportedException();
        }

        [Fact]
        public async Task AChangedWriteAccessIsSavedWithTheWorkspacePasswordAndAFailureIsReported()
        {
            var fileSystem = new FileSystem();
            var shared = DirectoryPath.Create(Path.Combine(mRoot, "Shared"));
            Directory.CreateDirectory(shared.FullPath);
            var storedUsers = new TeamworkWorkspaceUsersDataProvider(fileSystem);
            var owner = Guid.NewGuid();
            var member = Guid.NewGuid();
            storedUsers.AddNew(shared, new ServerlessTeamworkWorkspaceUser(shared, owner, "Anna", TeamworkWorkspaceUserRights.ReadWrite));
            storedUsers.AddNew(shared, new ServerlessTeamworkWorkspaceUser(shared, member, "Ben", TeamworkWorkspaceUserRights.Read));
            var workspace = new ServerlessTeamworkWorkspace(new Mock<IWorkspaceSettingsProvider>().Object, new Mock<ISettingsProvider>().Object,
                shared, DirectoryPath.Create(Path.Combine(mRoot, "Local", "1")), owner.ToString());
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.LocalTeamworkDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "Local")));
            var manager = new ServerlessTeamworkWorkspaceManager(fileSystem, settings.Object, new Mock<IMessageMediator>().Object,
                null, new Password(), null, null, null, null);
            var dialog = new Mock<IMessageDialog>();
            var users = await manager.GetWorkspaceUsersAsync(workspace, "s3cret");

            // A wrong password: the change is refused, reported, and the row shows the stored rights.
            var refused = new TeamworkUsersManagementViewModel(users, users.First(), "wrong", null, manager, dialog.Object);
            var refusedRow = refused.Users.Single(u => u.Username == "Ben");
            refusedRow.HasWriteAccess = true;
            await refused.SaveUserRightsAsync();
            dialog.Verify(d => d.ShowDialog(It.Is<MessageDialogOptions>(o => o.MessageType == MessageDialogType.Error)), Times.Once);
            Assert.False(refusedRow.HasWriteAccess);

            var window = new TeamworkUsersManagementViewModel(users, users.First(), "s3cret", null, manager, dialog.Object);
            var row = window.Users.Single(u => u.Username == "Ben");
            row.HasWriteAccess = true;
            await window.SaveUserRightsAsync();

            Assert.False(row.HasUpdates);
            Assert.Equal(TeamworkWorkspaceUserRights.ReadWrite, new TeamworkWorkspaceUsersDataProvider(fileSystem).GetForApplication(shared, member).UserRights);
            dialog.Verify(d => d.ShowDialog(It.IsAny<MessageDialogOptions>()), Times.Once);
        }

        [Fact]
        public async Task ARowWhoseDeleteIsRefusedStaysInTheList()
        {
            var fileSystem = new FileSystem();
            var shared = DirectoryPath.Create(Path.Combine(mRoot, "Shared"));
            Directory.CreateDirectory(shared.FullPath);
            var storedUsers = new TeamworkWorkspaceUsersDataProvider(fileSystem);
            var owner = Guid.NewGuid();
            storedUsers.AddNew(shared, new ServerlessTeamworkWorkspaceUser(shared, owner, "Anna", TeamworkWorkspaceUserRights.ReadWrite));
            storedUsers.AddNew(shared, new ServerlessTeamworkWorkspaceUser(shared, Guid.NewGuid(), "Ben", TeamworkWorkspaceUserRights.Read));
            var workspace = new ServerlessTeamworkWorkspace(new Mock<IWorkspaceSettingsProvider>().Object, new Mock<ISettingsProvider>().Object,
                shared, DirectoryPath.Create(Path.Combine(mRoot, "Local", "1")), owner.ToString());
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.LocalTeamworkDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "Local")));
            var manager = new ServerlessTeamworkWorkspaceManager(fileSystem, settings.Object, new Mock<IMessageMediator>().Object,
                null, new Password(), null, null, null, null);
            var dialog = new Mock<IMessageDialog>();
            dialog.Setup(d => d.SendWorkAsync(It.IsAny<Func<IMessageDialog, MessageDialogResult>>(), It.IsAny<DispatcherPriority>()))
                  .Returns(Task.FromResult(MessageDialogResult.Yes));
            var users = await manager.GetWorkspaceUsersAsync(workspace, "s3cret");

            // A wrong password: the server refuses the delete, so Ben is still a member and keeps his row.
            var window = new TeamworkUsersManagementViewModel(users, users.Single(u => u.UserName == "Anna"), "wrong", null, manager, dialog.Object);
            var reported = new TaskCompletionSource<bool>();
            dialog.Setup(d => d.ShowDialog(It.Is<MessageDialogOptions>(o => o.MessageType == MessageDialogType.Error)))
                  .Callback(() => reported.TrySetResult(true));
            window.Users.Single(u => u.Username == "Ben").DeleteUserCommand.Execute(null);

            // The command runs as async void: wait for the error, then for what would follow it.
            Assert.Same(reported.Task, await Task.WhenAny(reported.Task, Task.Delay(5000)));
            await Task.Delay(200);
            Assert.Contains(window.Users, u => u.Username == "Ben");
        }
    }
}
