using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels.ImageItemsCatalogger;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The tags-from-keywords run hands the catalogger its options: subfolders are scanned for all
    /// folders and for a selected folder with subfolders, not for a selected folder alone.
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

        [Theory]
        [InlineData(UseRepositoriesOption.AllFolders, true)]
        [InlineData(UseRepositoriesOption.SelectedFolderAndSubfodlers, true)]
        [InlineData(UseRepositoriesOption.SelectedFolder, false)]
        public async Task Run_PassesTheRepositoryModeAsIncludeSubfolders(UseRepositoriesOption mode, bool includeSubfolders)
        {
            var types = new Connecter.Model.ItemsTypeSystem.ItemsTypeSystem(ApplicationSettingsFiletypesViewModelTests.CreateProvider(new Dictionary<ushort, string>()));
            var settings = new ImageItemsCataloggerSettings(types.ImageItemType) { RepositoryMode = mode };
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(m => m.GlobalFolderNamesIgnoreList).Returns(string.Empty);
            var processes = new Mock<IBackgroundProcessesManager>();
            var catalogger = new RecordingCatalogger();

            var action = new Connecter.ViewModels.ImageItemsCatalogger.CatalogueItemsAction(null, settingsManager.Object, catalogger, new Mock<IPopupNotificationsQueue>().Object, processes.Object,
                new CatalogueItemsActionParams(settings, ImmutableArray.Create(DirectoryPath.Create("/photos"))));
            await action.ExecuteAsync();

            Assert.Equal(includeSubfolders, catalogger.Params.Options.IncludeSubfolders);
            Assert.Equal('_', catalogger.Params.Options.TagPathSeparator);
            processes.Verify(p => p.RegisterProcess(It.IsAny<IBackgroundProcess>()), Times.Once);
            processes.Verify(p => p.UnregisterProcess(It.IsAny<IBackgroundProcess>()), Times.Once);
        }
    }
}
