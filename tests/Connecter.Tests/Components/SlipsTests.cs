using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Components.FilenameAnalizer;
using Connecter.Components.Integration;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsTypeSystem;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// Slips mended in the components.
    /// </summary>
    public class SlipsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "client-sessions-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void AMalformedSessionFile_IsSkipped()
        {
            Directory.CreateDirectory(mDirectory);
            var client = Guid.NewGuid();
            File.WriteAllText(Path.Combine(mDirectory, "a.json"), "{\"ClientGuid\":\"" + client + "\",\"SessionGuid\":\"" + Guid.NewGuid() + "\",\"MessageFormat\":\"JSON\"}");
            File.WriteAllText(Path.Combine(mDirectory, "b.json"), "{\"ClientGuid\":");

            var settings = new Mock<IIntegrationSettings>();
            settings.Setup(s => s.ClientSessionsDirectoryPath).Returns(mDirectory.ToDirectoryPath());
            var service = new ClientSessionService(new FileSystem(), settings.Object);

            var session = Assert.Single(service.GetAllAsync(CancellationToken.None).Result);
            Assert.Equal(client, session.ClientGuid);
        }

        [Fact]
        public void AFileOrFolderName_RefusesTheDirectorySeparators()
        {
            // the rename dialogs' validator and the folder rename read this rule
            Assert.False(TextValidators.FileSystemItemNameTextValidator.IsValid("chair\\renders.max"));
            Assert.False(TextValidators.FileSystemItemNameTextValidator.IsValid("chair/renders.max"));
            Assert.True(TextValidators.FileSystemItemNameTextValidator.IsValid("chair (1).max"));
        }

        [Fact]
        public async Task AutoAssignPreviewsV2_ChecksEveryFolderLevel()
        {
            // learned from chair.obj and chair/renders/chair.jpg: the images sit in
            // <asset name>/renders below the asset's folder
            foreach (var name in new[] { "chair.obj", "chair/renders/chair.jpg", "lamp.obj", "lamp/renders/lamp.jpg", "lamp/drafts/lamp.jpg" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mDirectory, name)));
                File.WriteAllText(Path.Combine(mDirectory, name), "x");
            }
            var analizer = new FilenameAnalizer();
            var learned = new PatternBuilderService(analizer).Build(new[] { new FileWithImagesPair(Path.Combine(mDirectory, "chair.obj").ToFilePath(), Path.Combine(mDirectory, "chair/renders/chair.jpg").ToFilePath(), null) });
            var settings = new ItemPreviewsMatchSettings_v2
            {
                ItemsFileFormats = new[] { ".obj" },
                ImagesFileFormats = new[] { ".jpg" },
                DirectoryMode = ItemPreviewMatchDirectoryMode.Subdirectories,
                RepositoryMode = UseRepositoriesOption.SelectedFolderAndSubfodlers,
                MatchPatternPairs = learned.PatternPairs.Select(p => new PreviewsMatchPatternPair_v2(
                    p.ItemsMatchPattern.CreateTokenSequenceFilter(),
                    p.AdjustedImagesTempPattern.CreateTokenSequenceFilter(),
                    p.FolderLevelDataList.Select(d => new AutoAssignFolderLevelData(d.Level, d.AdjustedFolderTempPattern.CreateTokenSequenceFilter())).ToArray(),
                    p.AutoAssignFilenameAnalizerOptions, p.AutoAssignFilenameAnalizerOptionsForFolder)).ToArray()
            };
            var factory = new BaseItemFactory(new FileSystem());
            var items = new Mock<IItemsManager>();
            items.Setup(m => m.GetItemFor(It.IsAny<IFileInfo>())).Returns((IFileInfo f) => factory.CreateBaseItemFor(f.FullName.ToFilePath()));
            var typeSystem = new Mock<IItemTypeSystem>();
            typeSystem.Setup(t => t.ItemTypes).Returns(new ItemType[] { new ModelItemType() });
            var strategy = new ImageFilesToItemMatchStrategy_v2(analizer, settings);
            var enumerator = new MatchPreviewsDirectoryEnumerator(new FileSystem(), items.Object, typeSystem.Object, null, settings, strategy, mDirectory.ToDirectoryPath());
            var matches = new Dictionary<string, string>();
            await enumerator.EnumerateItemsAsync(CancellationToken.None, (item, itemDirectory) =>
            {
                var match = new ItemPreviewsMatch(item);
                strategy.MatchForItemStarted(item);
                new SubdirectoriesMatchStrategy(strategy).Match(match, itemDirectory);
                matches.Add(item.FilePath.FileName.Value, string.Join(",", match.MatchedImagesFullPaths.Select(p => p.FullPath.Substring(mDirectory.Length + 1).Replace('\\', '/')).OrderBy(n => n)));
                return Task.CompletedTask;
            });

            Assert.Equal("lamp/renders/lamp.jpg", matches["lamp.obj"]);
        }
    }
}
