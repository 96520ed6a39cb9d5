using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Connecter;
using Connecter.DataAccess;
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

        private static string[] Columns(FilePath database, string table)
        {
            using (var connection = new SQLiteConnection(string.Format("Data Source={0};Version=3", database.FullPath)))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = string.Format("PRAGMA table_info([{0}])", table);
                using (var reader = command.ExecuteReader())
                    return Enumerable.Range(0, int.MaxValue).TakeWhile(_ => reader.Read()).Select(_ => reader.GetString(1)).ToArray();
            }
        }

        [Fact]
        public void ANewSharedFolderGetsTheWorkspaceDatabasesAndAnOlderEventsDatabaseIsUpdated()
        {
            var fileSystem = new FileSystem();
            var settings = new Mock<IWorkspaceSettingsProvider>();
            var shared = DirectoryPath.Create(Path.Combine(mRoot, "Shared"));
            Directory.CreateDirectory(shared.FullPath);
            var workspace = new ServerlessTeamworkWorkspace(settings.Object, new Mock<ISettingsProvider>().Object,
                shared, DirectoryPath.Create(Path.Combine(mRoot, "Local", "1")), Guid.NewGuid().ToString());
            var initializer = new TeamworkWorkspaceResourceInitializer(fileSystem);

            Assert.False(initializer.CheckFolderForExistingSharedResources(shared));
            initializer.InitializeResources(workspace);

            Assert.True(initializer.CheckFolderForExistingSharedResources(shared));
            Assert.True(Directory.Exists(workspace.FullSizePreviewsDirectoryPath.FullPath));
            Assert.Contains("Item_ID", Columns(workspace.MainDatabasePath, "Previews"));
            Assert.Contains("CategoryGUID", Columns(workspace.LocalDatabasePath, "TagAttributes"));
            Assert.Equal(new[] { 3, 5, 3, 2, 3 }, new[] { workspace.WorkspaceEventsDatabasePath, workspace.LocalDatabasePath, workspace.CacheDatabasePath,
                workspace.CacheThumbnailsDatabasePath, workspace.CacheRevitThumbnailsDatabasePath }.Select(p => SQLiteUtil.GetDBUserVersion(p.FullPath)));

            // A workspace made by an older version: its events database has neither timestamps nor transactions.
            var older = DirectoryPath.Create(Path.Combine(mRoot, "Older"));
            Directory.CreateDirectory(older.FullPath);
            var olderWorkspace = new ServerlessTeamworkWorkspace(settings.Object, new Mock<ISettingsProvider>().Object,
                older, DirectoryPath.Create(Path.Combine(mRoot, "Local", "2")), Guid.NewGuid().ToString());
            SQLiteUtil.ExecuteNonQuery(olderWorkspace.WorkspaceEventsDatabasePath.FullPath,
                "CREATE TABLE [WorkspaceEvents] ([ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [ApplicationGuid] TEXT NOT NULL, [Event] BLOB NOT NULL); " +
                "INSERT INTO WorkspaceEvents (ApplicationGuid, Event) VALUES ('app', x'01'); PRAGMA user_version = 1;");

            initializer.InitializeResources(olderWorkspace);

            Assert.Equal(3, SQLiteUtil.GetDBUserVersion(olderWorkspace.WorkspaceEventsDatabasePath.FullPath));
            Assert.Equal(new[] { "ID", "ApplicationGuid", "Timestamp", "Event", "TransactionGuid" }, Columns(olderWorkspace.WorkspaceEventsDatabasePath, "WorkspaceEvents"));
            Assert.Equal(1L, SQLiteUtil.ExecuteScalar(olderWorkspace.WorkspaceEventsDatabasePath.FullPath, "SELECT COUNT(*) FROM WorkspaceEvents", 0L));
        }

        [Fact]
        public void ReadersOfASharedWorkspaceWaitWhileAnotherInstanceWrites()
        {
            var shared = DirectoryPath.Create(Path.Combine(mRoot, "Shared"));
            Directory.CreateDirectory(shared.FullPath);
            var settings = new Mock<IWorkspaceSettingsProvider>();
            var writerSide = new ServerlessTeamworkWorkspace(settings.Object, new Mock<ISettingsProvider>().Object,
                shared, DirectoryPath.Create(Path.Combine(mRoot, "Local", "1")), Guid.NewGuid().ToString());
            var readerSide = new ServerlessTeamworkWorkspace(settings.Object, new Mock<ISettingsProvider>().Object,
                shared, DirectoryPath.Create(Path.Combine(mRoot, "Local", "2")), Guid.NewGuid().ToString());

            // Readers share the workspace; a reserved (not yet writing) writer does not stop them.
            var writeLock = (IWriteLock)writerSide.AcquireWriteLock();
            readerSide.AcquireReadLock().Dispose();
            writerSide.AcquireReadLock().Dispose();

            writeLock.AcquireWrite();
            var reading = System.Threading.Tasks.Task.Run(() => readerSide.AcquireReadLock().Dispose());
            Assert.False(reading.Wait(1500));
            writeLock.Dispose();
            Assert.True(reading.Wait(5000));
            Assert.True(File.Exists(Path.Combine(shared.FullPath, "workspace_writeLock.lck")));
        }
    }
}
