using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Moq;
using Xunit;

namespace Connecter.Tests.Components
{
    // The duplicate finder as the process window runs it: settings, a progress object, and the
    // root repositories' folders with files the test writes.
    public class DuplicateAssetsFinderTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "dupfinder-" + Guid.NewGuid().ToString("N"));

        public DuplicateAssetsFinderTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "sub"));
            File.WriteAllText(Path.Combine(mRoot, "chair.txt"), "same bytes");
            File.WriteAllText(Path.Combine(mRoot, "sub", "chair.txt"), "same bytes");
            File.WriteAllText(Path.Combine(mRoot, "sub", "table.txt"), "same bytes");
            File.WriteAllText(Path.Combine(mRoot, "sub", "lamp.txt"), "other text");
            File.WriteAllText(Path.Combine(mRoot, "sub", "chair.dat"), "same bytes");
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private static IRepository Repository(string path)
        {
            var repository = new Mock<IRepository>();
            repository.Setup(r => r.DirectoryPath).Returns(path.ToDirectoryPath());
            return repository.Object;
        }

        // The folder selected in the main window is "sub" (read only in selected-folder mode).
        private Task<List<DuplicateAssetsFinderResultsGroup>> FindAsync(DuplicateAssetsFinderSettings settings)
        {
            settings.FileFormatEntries.Add(new FileFormatsSettingEntry(ItemTypeID.Other, true, new[] { FileExtension.Create(".txt") }));
            return RunAsync(settings);
        }

        private Task<List<DuplicateAssetsFinderResultsGroup>> RunAsync(DuplicateAssetsFinderSettings settings)
        {
            var repositories = new Mock<IRootRepositoriesContainer>();
            repositories.Setup(r => r.GetEnumerator()).Returns(() => new List<IRepository> { Repository(mRoot) }.GetEnumerator());
            var currentState = new Mock<ICurrentStateService>();
            currentState.Setup(c => c.SelectedRepository).Returns(Repository(Path.Combine(mRoot, "sub")));
            var resolver = new Mock<IItemTypeResolver>();
            var typeSystem = new Mock<IItemTypeSystem>();
            typeSystem.Setup(t => t.CreateTypeResolver()).Returns(resolver.Object);

            var finder = new DuplicateAssetsFinder(new sybelio.IO.FileSystem(), new Mock<IItemsManager>().Object, typeSystem.Object, repositories.Object, currentState.Object);
            return finder.FindDuplicateAssetsAsync(settings, Progress(CancellationToken.None));
        }

        // DuplicateAssetsFinderProgress is in both Core (012) and Components (005, internal), so the
        // test hands the finder the interface.
        private static IDuplicateAssetsFinderProgress Progress(CancellationToken token)
        {
            var progress = new Mock<IDuplicateAssetsFinderProgress>();
            progress.Setup(p => p.CancellationToken).Returns(token);
            return progress.Object;
        }

        private static string[] Names(DuplicateAssetsFinderResultsGroup group)
        {
            return group.Results.Select(r => Path.GetFileName(r.FilePath.FullPath)).ToArray();
        }

        [Fact]
        public async Task Same_name_groups_the_two_chairs_with_the_first_as_original_and_skips_other_extensions()
        {
            var groups = await FindAsync(new DuplicateAssetsFinderSettings { SameFileName = true });

            var group = Assert.Single(groups);
            Assert.Equal(new[] { "chair.txt", "chair.txt" }, Names(group));
            Assert.Same(ComparisonResultAssetContentType.Original, group.Results[0].ComparisonResultContentType);
            Assert.Same(ComparisonResultAssetContentType.Duplicate, group.Results[1].ComparisonResultContentType);
            Assert.True(group.HasOriginal);
        }

        [Fact]
        public async Task Comparing_content_groups_equal_bytes_whatever_the_name_and_leaves_different_bytes_out()
        {
            var groups = await FindAsync(new DuplicateAssetsFinderSettings { ContentMode = DuplicateAssetsFinderContentMode.CompareContent });

            var group = Assert.Single(groups);
            Assert.Equal(3, group.Results.Count);
            Assert.DoesNotContain("lamp.txt", Names(group));
        }

        [Fact]
        public async Task Content_and_name_together_require_both()
        {
            var groups = await FindAsync(new DuplicateAssetsFinderSettings { ContentMode = DuplicateAssetsFinderContentMode.CompareContent, SameFileName = true });

            Assert.Equal(new[] { "chair.txt", "chair.txt" }, Names(Assert.Single(groups)));
        }

        [Fact]
        public async Task The_selected_folder_search_groups_the_duplicates_under_that_folder_and_none_outside_it()
        {
            var groups = await FindAsync(new DuplicateAssetsFinderSettings
            {
                ContentMode = DuplicateAssetsFinderContentMode.CompareContent,
                RepositoryMode = DuplicateAssetsFinderRepositoryMode.SelectedFolder,
                IncludeSubrepositories = true
            });

            var group = Assert.Single(groups);
            Assert.Equal(new[] { "chair.txt", "table.txt" }, Names(group).OrderBy(n => n));
            Assert.All(group.Results, r => Assert.Equal(Path.Combine(mRoot, "sub"), Path.GetDirectoryName(r.FilePath.FullPath)));
        }

        // The main window's format drop-down: unticking one extension of the 3D type
        // (DuplicateAssetsFinderFileFormatsViewModel.FileFormatChanged) removes it from the
        // settings, and the search leaves those files out while the type's other formats stay.
        [Fact]
        public async Task An_extension_unticked_in_the_formats_drop_down_is_left_out_of_the_search()
        {
            File.WriteAllText(Path.Combine(mRoot, "vase.obj"), "obj");
            File.WriteAllText(Path.Combine(mRoot, "sub", "vase.obj"), "obj");
            File.WriteAllText(Path.Combine(mRoot, "vase.fbx"), "fbx");
            File.WriteAllText(Path.Combine(mRoot, "sub", "vase.fbx"), "fbx");
            var modelType = new Connecter.Model.ItemsTypeSystem.ModelItemType();
            var settings = new DuplicateAssetsFinderSettings { SameFileName = true };
            settings.Initialize(new ItemType[] { modelType });

            settings.RemoveExtension(modelType, FileExtension.Create(".fbx"));
            var groups = await RunAsync(settings);

            Assert.Equal(new[] { "vase.obj", "vase.obj" }, Names(Assert.Single(groups)));
        }

        [Fact]
        public async Task A_cancelled_search_throws_instead_of_returning_partial_groups()
        {
            var repositories = new Mock<IRootRepositoriesContainer>();
            var progress = Progress(new CancellationToken(true));
            var finder = new DuplicateAssetsFinder(new sybelio.IO.FileSystem(), new Mock<IItemsManager>().Object, new Mock<IItemTypeSystem>().Object, repositories.Object, new Mock<ICurrentStateService>().Object);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => finder.FindDuplicateAssetsAsync(new DuplicateAssetsFinderSettings { SameFileName = true }, progress));
        }
    }
}
