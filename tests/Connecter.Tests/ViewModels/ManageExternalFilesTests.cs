using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.ViewModels.ManageExternalFiles;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The manage-external-files dialog keeps its search folders in the component settings, and
    /// keeps the renames it made so they can be undone together.
    /// </summary>
    public class ManageExternalFilesTests
    {
        private static ExternalFilesSettingsProvider CreateSettings(Dictionary<ushort, string> store)
        {
            var provider = new Mock<IComponentSettingsProvider>();
            provider.Setup(p => p.TryGetStringValue(It.IsAny<ushort>()))
                    .Returns((ushort key) => store.TryGetValue(key, out var value) ? value : null);
            provider.Setup(p => p.SetStringValue(It.IsAny<ushort>(), It.IsAny<string>()))
                    .Callback((ushort key, string value) => store[key] = value);
            return new ExternalFilesSettingsProvider(provider.Object);
        }

        [Fact]
        public void SearchFolders_AreStoredWithTheirLockFlagAndReadBack()
        {
            var store = new Dictionary<ushort, string>();
            var settings = CreateSettings(store);

            settings.DirectoriesForSearch = new[]
            {
                new DirectoryForSearch(@"C:\maps", true),
                new DirectoryForSearch(@"D:\textures", false),
            };
            var read = CreateSettings(store).DirectoriesForSearch.ToArray();

            Assert.Equal(new[] { @"C:\maps", @"D:\textures" }, read.Select(d => d.FullPath));
            Assert.Equal(new[] { true, false }, read.Select(d => d.IsLocked));

            settings.DirectoriesForSearch = new DirectoryForSearch[0];
            Assert.Empty(settings.DirectoriesForSearch);
        }

        [Fact]
        public void ChangeSet_RevertGivesTheAssetsTheirOldNamesBack()
        {
            var asset = new Mock<IMaxAssetMetadata>();
            asset.Setup(a => a.FileName).Returns(FileName.Create("wood.jpg"));
            var changeSet = new ExternalFilesChangeSet();

            changeSet.RegisterChanges(new ExternalFileChange[] { ExrnalFileFileNameChange.ApplyOn(asset.Object, FileName.Create("oak.jpg")) });
            changeSet.RevertChangesOnAssets();

            asset.Verify(a => a.ChangeFileName(FileName.Create("oak.jpg")), Times.Once);
            asset.Verify(a => a.ChangeFileName(FileName.Create("wood.jpg")), Times.Once);
            Assert.True(changeSet.IsNotEmpty);
        }

        [Fact]
        public void ChangeSet_RevertOfTwoRenamesGivesTheFirstNameBack()
        {
            var name = FileName.Create("wood.jpg");
            var asset = new Mock<IMaxAssetMetadata>();
            asset.Setup(a => a.FileName).Returns(() => name);
            asset.Setup(a => a.ChangeFileName(It.IsAny<FileName>())).Callback((FileName n) => name = n);
            var changeSet = new ExternalFilesChangeSet();

            changeSet.RegisterChanges(new ExternalFileChange[] { ExrnalFileFileNameChange.ApplyOn(asset.Object, FileName.Create("oak.jpg")) });
            changeSet.RegisterChanges(new ExternalFileChange[] { ExrnalFileFileNameChange.ApplyOn(asset.Object, FileName.Create("ash.jpg")) });
            changeSet.RevertChangesOnAssets();

            Assert.Equal(FileName.Create("wood.jpg"), name);
        }
    }
}
