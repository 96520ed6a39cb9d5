using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Components.FilenameAnalizer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsTypeSystem;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // Auto-assign previews as the v2 window runs it: the pattern service learns from one example
    // (a 3D file and its preview image), the learned pair is turned into filters as the window's
    // view model does, and the folder is walked item by item the way the match action walks it
    // (the strategy the directory mode picks, the v2 image strategy judging each image). The
    // previews manager that finally attaches the images touches WPF, so the test stops at the
    // match each item collected.
    public class AutoAssignPreviewsTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "autoassign-" + Guid.NewGuid().ToString("N"));
        private readonly FilenameAnalizer mAnalizer = new FilenameAnalizer();

        public AutoAssignPreviewsTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "flat", "models"));
            Directory.CreateDirectory(Path.Combine(mRoot, "lib", "models"));
            foreach (var name in new[] { "flat/chair.obj", "flat/chair_preview.jpg", "flat/table.obj", "flat/table_preview.jpg", "flat/lamp.jpg", "flat/chair_wire.jpg", "flat/models/sofa.obj",
                "lib/models/sofa.obj", "lib/models/bed.obj", "lib/models/bed_preview.jpg", "lib/sofa_preview.jpg", "lib/bed_preview.jpg" })
            {
                File.WriteAllText(Path.Combine(mRoot, name), "x");
            }
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private FilePath PathOf(string name)
        {
            return Path.Combine(mRoot, name).ToFilePath();
        }

        // The items manager hands out the model's own items for the files the enumerator finds.
        private static IItemsManager ItemsManager()
        {
            var factory = new BaseItemFactory(new FileSystem());
            var manager = new Mock<IItemsManager>();
            manager.Setup(m => m.GetItemFor(It.IsAny<IFileInfo>())).Returns((IFileInfo f) => factory.CreateBaseItemFor(f.FullName.ToFilePath()));
            return manager.Object;
        }

        private static IItemTypeSystem TypeSystem()
        {
            var typeSystem = new Mock<IItemTypeSystem>();
            typeSystem.Setup(t => t.ItemTypes).Returns(new ItemType[] { new ModelItemType() });
            return typeSystem.Object;
        }

        private ItemPreviewsMatchSettings_v2 Learn(FileWithImagesPair example, ItemPreviewMatchDirectoryMode directoryMode)
        {
            var result = new PatternBuilderService(mAnalizer).Build(new[] { example });
            Assert.Equal(PatternBuilderServiceResultStatus.OK, result.Status);

            return new ItemPreviewsMatchSettings_v2
            {
                ItemsFileFormats = new[] { ".obj" },
                ImagesFileFormats = new[] { ".jpg" },
                DirectoryMode = directoryMode,
                RepositoryMode = UseRepositoriesOption.SelectedFolderAndSubfodlers,
                MatchPatternPairs = result.PatternPairs.Select(p => new PreviewsMatchPatternPair_v2(
                    p.ItemsMatchPattern.CreateTokenSequenceFilter(),
                    p.AdjustedImagesTempPattern.CreateTokenSequenceFilter(),
                    p.FolderLevelDataList.Select(d => new AutoAssignFolderLevelData(d.Level, d.AdjustedFolderTempPattern.CreateTokenSequenceFilter())).ToArray(),
                    p.AutoAssignFilenameAnalizerOptions, p.AutoAssignFilenameAnalizerOptionsForFolder)).ToArray()
            };
        }

        // item file name -> the images matched to it (paths under the test folder)
        private Task<Dictionary<string, string[]>> MatchAsync(string folder, IItemPreviewsMatchSettings_v2 settings, Func<IImageFilesToItemMatchStrategy, IMatchStrategy> matchStrategy)
        {
            return MatchAsync(folder, settings, new ImageFilesToItemMatchStrategy_v2(mAnalizer, settings), matchStrategy);
        }

        private async Task<Dictionary<string, string[]>> MatchAsync(string folder, IItemPreviewsMatchSettingsBase settings, IImageFilesToItemMatchStrategy strategy, Func<IImageFilesToItemMatchStrategy, IMatchStrategy> matchStrategy)
        {
            var enumerator = new MatchPreviewsDirectoryEnumerator(new FileSystem(), ItemsManager(), TypeSystem(), null, settings, strategy, Path.Combine(mRoot, folder).ToDirectoryPath());
            var matches = new Dictionary<string, string[]>();
            await enumerator.EnumerateItemsAsync(CancellationToken.None, (item, itemDirectory) =>
            {
                var match = new ItemPreviewsMatch(item);
                strategy.MatchForItemStarted(item);
                matchStrategy(strategy).Match(match, itemDirectory);
                matches.Add(item.FilePath.FileName.Value, match.MatchedImagesFullPaths.Select(p => p.FullPath.Substring(mRoot.Length + 1).Replace('\\', '/')).OrderBy(n => n).ToArray());
                return Task.CompletedTask;
            });
            return matches;
        }

        [Fact]
        public async Task One_example_beside_its_3D_file_pairs_every_asset_with_its_own_preview_in_the_same_folder()
        {
            var settings = Learn(new FileWithImagesPair(PathOf("flat/chair.obj"), PathOf("flat/chair_preview.jpg"), null), ItemPreviewMatchDirectoryMode.SameDirectory);

            var matches = await MatchAsync("flat", settings, s => new SameDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "flat/chair_preview.jpg" }, matches["chair.obj"]);
            Assert.Equal(new[] { "flat/table_preview.jpg" }, matches["table.obj"]);
            // the sofa's folder holds no image of it; lamp.jpg belongs to no asset
            Assert.Empty(matches["sofa.obj"]);
        }

        [Fact]
        public async Task Searching_the_selected_folder_only_leaves_its_subfolders_out()
        {
            var settings = Learn(new FileWithImagesPair(PathOf("flat/chair.obj"), PathOf("flat/chair_preview.jpg"), null), ItemPreviewMatchDirectoryMode.SameDirectory);
            // "Search in: Selected folder" in the window
            settings.RepositoryMode = UseRepositoriesOption.SelectedFolder;

            var matches = await MatchAsync("flat", settings, s => new SameDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "chair.obj", "table.obj" }, matches.Keys.OrderBy(n => n));
        }

        [Fact]
        public async Task Latest_versions_of_assets_only_leaves_the_older_versions_out()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "versions"));
            foreach (var name in new[] { "chair01.obj", "chair02.obj", "chair02_preview.jpg", "table01.obj" })
            {
                File.WriteAllText(Path.Combine(mRoot, "versions", name), "x");
            }
            var settings = Learn(new FileWithImagesPair(PathOf("versions/chair02.obj"), PathOf("versions/chair02_preview.jpg"), null), ItemPreviewMatchDirectoryMode.SameDirectory);
            settings.IncludeLatestVersionItemsOnly = true;

            var matches = await MatchAsync("versions", settings, s => new SameDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "chair02.obj", "table01.obj" }, matches.Keys.OrderBy(n => n));
        }

        [Fact]
        public async Task Latest_versions_of_assets_only_keeps_the_latest_version_of_each_format()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "formats"));
            foreach (var name in new[] { "chair01.obj", "chair02.obj", "chair01.fbx", "chair02_preview.jpg" })
            {
                File.WriteAllText(Path.Combine(mRoot, "formats", name), "x");
            }
            var settings = Learn(new FileWithImagesPair(PathOf("formats/chair02.obj"), PathOf("formats/chair02_preview.jpg"), null), ItemPreviewMatchDirectoryMode.SameDirectory);
            settings.ItemsFileFormats = new[] { ".obj", ".fbx" };
            settings.IncludeLatestVersionItemsOnly = true;

            var matches = await MatchAsync("formats", settings, s => new SameDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "chair01.fbx", "chair02.obj" }, matches.Keys.OrderBy(n => n));
        }

        [Fact]
        public async Task Previews_in_the_folder_above_the_assets_are_found_by_the_parent_directory_strategy()
        {
            // the example's preview sits one folder above its 3D file, which makes the window
            // pick the parent-directory mode
            var settings = Learn(new FileWithImagesPair(PathOf("lib/models/sofa.obj"), PathOf("lib/sofa_preview.jpg"), null), ItemPreviewMatchDirectoryMode.ParentDirectory);

            var matches = await MatchAsync("lib/models", settings, s => new ParentDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "lib/sofa_preview.jpg" }, matches["sofa.obj"]);
            // the bed's image beside it is not looked at; the one above it is
            Assert.Equal(new[] { "lib/bed_preview.jpg" }, matches["bed.obj"]);
        }

        [Fact]
        public async Task An_image_exclude_pattern_of_the_legacy_tool_keeps_matching_images_off_their_asset()
        {
            // as the image files window of the legacy tool builds them: images named
            // "<asset name><anything>", except "<asset name>_wire"
            var matchBuilder = new ImagesMatchPatternBuilder();
            matchBuilder.StartBuild();
            matchBuilder.AddPatternEntry(PatternEntryType.ItemName);
            matchBuilder.AddPatternEntry(PatternEntryType.WordChars);
            var excludeBuilder = new ImagesExcludePatternBuilder();
            excludeBuilder.SetMatchPatternBuilder(matchBuilder);
            excludeBuilder.StartBuild();
            excludeBuilder.AddPatternEntry(PatternEntryType.ItemName);
            excludeBuilder.AddPatternEntry(PatternEntryType.ExactString, "_wire");
            Assert.True(excludeBuilder.IsPatternValid);

            var settings = new Mock<IItemPreviewsMatchSettings>();
            settings.SetupAllProperties();
            settings.Setup(s => s.ItemsFileFormats).Returns(new[] { ".obj" });
            settings.Setup(s => s.ImagesFileFormats).Returns(new[] { ".jpg" });
            settings.Object.DirectoryMode = ItemPreviewMatchDirectoryMode.SameDirectory;
            settings.Object.ItemsMatchPattern = new EmptyMatchPattern();
            settings.Object.ItemsExcludePattern = new EmptyMatchPattern();
            settings.Object.FoldersMatchPattern = new EmptyMatchPattern();
            settings.Object.FoldersExcludePattern = new EmptyMatchPattern();
            settings.Object.ImageFilesMatchPattern = matchBuilder.Pattern;
            settings.Object.ImageFilesExcludePattern = excludeBuilder.Pattern;

            var matches = await MatchAsync("flat", settings.Object, new ImageFilesToItemMatchStrategy_v1(settings.Object), s => new SameDirectoryMatchStrategy(s));

            Assert.Equal(new[] { "flat/chair_preview.jpg" }, matches["chair.obj"]);
            Assert.Equal(new[] { "flat/table_preview.jpg" }, matches["table.obj"]);
        }
    }
}
