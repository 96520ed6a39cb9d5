using System;
using System.IO;
using Connecter.Model;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The application's SettingsManager over its xml settings file, started from the embedded
    /// default file in a folder the test makes.
    /// </summary>
    public class SettingsManagerTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "ModelSettingsManager_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private SettingsManager Open()
        {
            var manager = new SettingsManager(null, new ApplicationSettingsProvider(new FileSystem()));
            manager.Initialize(mDirectory, Path.Combine(mDirectory, "user"), Path.Combine(mDirectory, "plugins"), Path.Combine(mDirectory, "logs"), Path.Combine(mDirectory, "lib"));
            return manager;
        }

        [Fact]
        public void SavedSettings_AreReadBackAfterARestart_UnderTheSharedKeys()
        {
            var manager = Open();
            Assert.True(File.Exists(Path.Combine(mDirectory, "appsettings.xml")));
            Assert.False(manager.ShowHiddenFolders);

            manager.ShowHiddenFolders = true;
            manager.TagsSortMode = TagsSortMode.ByNameDescending;

            var reopened = Open();
            Assert.True(reopened.ShowHiddenFolders);
            Assert.Equal(TagsSortMode.ByNameDescending, reopened.TagsSortMode);
            // Callers of ISettingsManager name the same settings by 003's numbers.
            Assert.True(reopened.SettingExists(SettingsKeys.TagsSortMode));
            Assert.False(reopened.SettingExists(SettingsKeys.LastActiveSearchFiltersString));
        }

        [Fact]
        public void AWorkspaceKeepsItsMigrationDataApartFromItsLastActiveCollections()
        {
            Directory.CreateDirectory(mDirectory);
            var provider = new WorkspaceSettingsProviderFactory(new FileSystem()).CreateProvider();
            provider.Initialize(Path.Combine(mDirectory, "settings.xml"));

            provider.SetLongValues(SettingsKeys.LastActiveItemCollections, new[] { 3L, 5L });
            provider.SetStringValue(SettingsKeys.MigrationData, "migrated");

            Assert.Equal(new[] { 3L, 5L }, provider.GetLongValues(SettingsKeys.LastActiveItemCollections));
        }

        [Fact]
        public void AWorkspaceSettingStoredInTheActiveWorkspace_IsReportedAsExisting()
        {
            Directory.CreateDirectory(mDirectory);
            var provider = new WorkspaceSettingsProviderFactory(new FileSystem()).CreateProvider();
            provider.Initialize(Path.Combine(mDirectory, "settings.xml"));
            provider.SetStringValue(SettingsKeys.MigrationData, "migrated");
            var workspace = new Mock<IWorkspace>();
            workspace.Setup(w => w.SettingsProvider).Returns(provider);

            var manager = Open();
            manager.InitializeActiveWorkspace(workspace.Object);

            Assert.True(manager.SettingExists(SettingsKeys.MigrationData));
            Assert.False(manager.SettingExists(SettingsKeys.RecentFolderPaths));
        }
    }
}
