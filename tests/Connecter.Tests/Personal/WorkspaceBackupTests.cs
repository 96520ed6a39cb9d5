using System;
using System.IO;
using System.Linq;
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.IO;
using Connecter.Model.Personal;
using Connecter.WorkspaceBackup;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Personal
{
    public class WorkspaceBackupTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "backup-tests-" + Guid.NewGuid().ToString("N"));

        public WorkspaceBackupTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void RemovingOldBackupsKeepsTheNewestOfThisWorkspaceOnly()
        {
            var fileSystem = new FileSystem();
            var storage = new BackupStorage(fileSystem);
            var backups = DirectoryPath.Create(Path.Combine(mRoot, "backups"));
            Directory.CreateDirectory(backups.FullPath);
            var alpha = new FakeWorkspace(Path.Combine(mRoot, "Alpha"));
            var beta = new FakeWorkspace(Path.Combine(mRoot, "Beta"));

            var start = new DateTime(2024, 1, 1, 12, 0, 0);
            var alphaBackups = Enumerable.Range(0, 4).Select(i => storage.CreateBackupFilePath(alpha, backups, start.AddDays(i))).ToArray();
            foreach (var path in alphaBackups)
                File.WriteAllText(path.FullPath, "zip");
            var betaBackup = storage.CreateBackupFilePath(beta, backups, start);
            File.WriteAllText(betaBackup.FullPath, "zip");
            string unrelated = Path.Combine(backups.FullPath, "Alpha_backup_notadate.zip");
            File.WriteAllText(unrelated, "zip");

            var action = new RemoveOldBackupsAction(fileSystem, storage, new RemoveOldBackupsActionParams(alpha, backups, 2));
            action.ExecuteAsync().Wait();

            Assert.Equal(new[] { alphaBackups[0].FullPath, alphaBackups[1].FullPath }, action.RemovedBackups.Select(b => b.BackupFilePath.FullPath).OrderBy(p => p));
            Assert.Equal(new[] { alphaBackups[3].FullPath, alphaBackups[2].FullPath }, storage.GetBackups(alpha, backups).Select(b => b.BackupFilePath.FullPath));
            Assert.Equal(start.AddDays(3), storage.GetLastBackup(alpha, backups).BackupFinishedAt);
            Assert.True(File.Exists(betaBackup.FullPath));
            Assert.True(File.Exists(unrelated));
        }

        [Fact]
        public void NoLimitAndMissingDirectoryRemoveNothing()
        {
            var fileSystem = new FileSystem();
            var storage = new BackupStorage(fileSystem);
            var alpha = new FakeWorkspace(Path.Combine(mRoot, "Alpha"));
            var backups = DirectoryPath.Create(mRoot);
            File.WriteAllText(storage.CreateBackupFilePath(alpha, backups, DateTime.Now).FullPath, "zip");

            var unlimited = new RemoveOldBackupsAction(fileSystem, storage, new RemoveOldBackupsActionParams(alpha, backups, 0));
            unlimited.ExecuteAsync().Wait();
            var missing = new RemoveOldBackupsAction(fileSystem, storage, new RemoveOldBackupsActionParams(alpha, DirectoryPath.Create(Path.Combine(mRoot, "none")), 1));
            missing.ExecuteAsync().Wait();

            Assert.Empty(unlimited.RemovedBackups);
            Assert.Empty(missing.RemovedBackups);
            Assert.Single(storage.GetBackups(alpha, backups));
        }

        [Theory]
        [InlineData(BackupMode.None, null, false)]
        [InlineData(BackupMode.Daily, null, true)]
        [InlineData(BackupMode.NextExit, 0.0, true)]
        [InlineData(BackupMode.Daily, 0.9, false)]
        [InlineData(BackupMode.Daily, 1.0, true)]
        [InlineData(BackupMode.Weekly, 6.9, false)]
        [InlineData(BackupMode.Weekly, 7.0, true)]
        [InlineData(BackupMode.Monthly, 27.0, false)]
        [InlineData(BackupMode.Monthly, 31.0, true)]
        public void ScheduledBackupIsDueAfterTheModesPeriod(BackupMode mode, double? daysSinceLastAttempt, bool expectedDue)
        {
            var now = new DateTime(2024, 2, 1, 12, 0, 0, DateTimeKind.Utc);
            var lastAttempt = daysSinceLastAttempt.HasValue ? new LastBackupAttemptData(now.AddDays(-daysSinceLastAttempt.Value), true) : null;

            Assert.Equal(expectedDue, ExecuteScheduledBackupAction.IsBackupDue(mode, lastAttempt, now));
        }

        private class FakeWorkspace : IPersonalWorkspace
        {
            public FakeWorkspace(string path)
            {
                WorkspacePath = DirectoryPath.Create(path);
            }

            public DirectoryPath WorkspacePath { get; }
            public System.Collections.Generic.IEnumerable<WorkspaceDatabaseDetails> DatabaseDetailsList => throw new NotSupportedException();
            public FilePath MainDatabasePath => throw new NotSupportedException();
            public DirectoryPath FullSizePreviewsDirectoryPath => throw new NotSupportedException();
            public DirectoryPath WorkspaceManagementDirectoryPath => throw new NotSupportedException();
            public DirectoryPath BackupManagementDirectoryPath => throw new NotSupportedException();
            public ISettingsProvider SharedSettingsProvider => throw new NotSupportedException();
            public WorkspaceType WorkspaceType => WorkspaceType.Personal;
            public string Location => WorkspacePath.FullPath;
            public string DisplayName => Location;
            public FilePath CacheDatabasePath => throw new NotSupportedException();
            public FilePath CacheThumbnailsDatabasePath => throw new NotSupportedException();
            public FilePath CacheMaterialThumbnailsDatabasePath => throw new NotSupportedException();
            public FilePath CacheRevitThumbnailsDatabasePath => throw new NotSupportedException();
            public IWorkspaceSettingsProvider SettingsProvider => throw new NotSupportedException();
            public bool Equals(IWorkspace other) => ReferenceEquals(this, other);
        }
    }
}
