using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels.ImageItemsCatalogger;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The tags-from-keywords run hands the catalogger its options: subfolders are scanned for all
    /// folders and for a selected folder with subfolders, not for a selected folder alone; the
    /// window's Start hands it the folders its "Search in" names; the keywords left on the window's
    /// ignore list (as its editor writes them) are the ones the run skips.
    /// </summary>
    public class CatalogueItemsActionTests
    {
        private class RecordingCatalogger : IImageItemsCatalogger
        {
            public CatalogueImageItemsActionParams Params;
            public bool HasLastOperations => false;
            public Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms, IProgress<IImageItemsCataloggerProgressInfo> progress)
            {
                Params = prms;
                return Task.CompletedTask;
            }
            public Task UndoLastOperationsAsync() => Task.CompletedTask;
        }

        [Fact]
        public void Start_with_the_selected_folder_chosen_tags_only_that_folder()
        {
            var types = new Connecter.Model.ItemsTypeSystem.ItemsTypeSystem(ApplicationSettingsFiletypesViewModelTests.CreateProvider(new Dictionary<ushort, string>()));
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(m => m.GlobalFolderNamesIgnoreList).Returns(string.Empty);
            var roots = new Mock<IRootRepositoriesContainer>();
            roots.Setup(r => r.GetEnumerator()).Returns(() => new List<IRepository> { Repository("/photos"), Repository("/renders") }.GetEnumerator());
            var currentState = new Mock<ICurrentStateService>();
            currentState.Setup(c => c.SelectedRepository).Returns(Repository("/photos/trip"));
            var catalogger = new RecordingCatalogger();

            var viewModel = new ImageItemsCataloggerViewModel(types, settingsManager.Object, new Mock<IMessageDialog>().Object, null, catalogger, currentState.Object, null, roots.Object, null,
                new Mock<IImageItemsCataloggerSettingsProvider>().Object, new Mock<IPopupNotificationsQueue>().Object, new Mock<IBackgroundProcessesManager>().Object);
            // "Search in: Selected folder" in the window
            viewModel.Settings.RepositoryMode = UseRepositoriesOption.SelectedFolder;
            viewModel.StartCommand.Execute(null);

            Assert.Equal(new[] { DirectoryPath.Create("/photos/trip") }, catalogger.Params.RepositoryPaths);
            Assert.False(catalogger.Params.Options.IncludeSubfolders);
        }

        private static IRepository Repository(string path)
        {
            var repository = new Mock<IRepository>();
            repository.Setup(r => r.DirectoryPath).Returns(DirectoryPath.Create(path));
            return repository.Object;
        }

        [Theory]
        [InlineData(UseRepositoriesOption.AllFolders, true)]
        [InlineData(UseRepositoriesOption.SelectedFolderAndSubfodlers, true)]
        [InlineData(UseRepositoriesOption.SelectedFolder, false)]
        public async Task Run_PassesTheRepositoryModeAsIncludeSubfolders(UseRepositoriesOption mode, bool includeSubfolders)
        {
            var types = new Connecter.Model.ItemsTypeSystem.ItemsTypeSystem(ApplicationSettingsFiletypesViewModelTests.CreateProvider(new Dictionary<ushort, string>()));
            var settings = new ImageItemsCataloggerSettings(types.ImageItemType) { RepositoryMode = mode, IgnoredTags = new List<string> { "Dog" } };
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(m => m.GlobalFolderNamesIgnoreList).Returns(string.Empty);
            var processes = new Mock<IBackgroundProcessesManager>();
            var catalogger = new RecordingCatalogger();

            var action = new Connecter.ViewModels.ImageItemsCatalogger.CatalogueItemsAction(null, settingsManager.Object, catalogger, new Mock<IPopupNotificationsQueue>().Object, processes.Object,
                new CatalogueItemsActionParams(settings, ImmutableArray.Create(DirectoryPath.Create("/photos"))));
            await action.ExecuteAsync();

            Assert.Equal(includeSubfolders, catalogger.Params.Options.IncludeSubfolders);
            Assert.Equal('_', catalogger.Params.Options.TagPathSeparator);
            Assert.Equal(new[] { "Dog" }, catalogger.Params.Options.IgnoredTags);
            processes.Verify(p => p.RegisterProcess(It.IsAny<IBackgroundProcess>()), Times.Once);
            processes.Verify(p => p.UnregisterProcess(It.IsAny<IBackgroundProcess>()), Times.Once);
        }
    }
}
