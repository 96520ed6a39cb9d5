using System;
using System.IO;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Personal;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Personal
{
    public class PersonalWorkspaceResourcesTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "personal-resources-tests-" + Guid.NewGuid().ToString("N"));

        public PersonalWorkspaceResourcesTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            // SQLite may still be releasing a journal file here ("Directory not empty"); the temp
            // folder is then left behind rather than failing the test.
            try { Directory.Delete(mRoot, true); } catch (IOException) { }
        }

        [Fact]
        public void ANewFolderGetsTheCurrentDatabasesAndAStaleCacheIsReplaced()
        {
            var workspace = new PersonalWorkspace(new Mock<IWorkspaceSettingsProvider>().Object, DirectoryPath.Create(mRoot));
            var initializer = new PersonalWorkspaceInitializer(new FileSystem());

            initializer.InitializeResources(workspace);

            Assert.Equal(initializer.CurrentWorkspaceVersion, initializer.GetWorkspaceVersion(workspace.WorkspacePath));
            Assert.True(Directory.Exists(workspace.FullSizePreviewsDirectoryPath.FullPath));
            Assert.True(SQLiteUtil.Exists(workspace.MainDatabasePath.FullPath, "sqlite_master", "name = 'DynamicSubsets'"));

            // A thumbnails cache of another version is dropped for the bundled one, and the cached
            // previews lose their thumbnail links.
            SQLiteUtil.ExecuteNonQuery(workspace.CacheDatabasePath.FullPath, "INSERT INTO Items (FullPathEnc, LastWriteTime, FileSize) VALUES ('a', '2024-01-01', 1); " +
                "INSERT INTO Previews ([Index], Width, Height, Thumbnail_ID, Item_ID) VALUES (0, 10, 10, 7, 1);");
            SQLiteUtil.SetDBUserVersion(workspace.CacheThumbnailsDatabasePath.FullPath, 1);

            initializer.InitializeResources(workspace);

            Assert.Equal(2, SQLiteUtil.GetDBUserVersion(workspace.CacheThumbnailsDatabasePath.FullPath));
            Assert.Equal(0L, SQLiteUtil.ExecuteScalar(workspace.CacheDatabasePath.FullPath, "SELECT Thumbnail_ID FROM Previews", -1L));
        }
    }
}
