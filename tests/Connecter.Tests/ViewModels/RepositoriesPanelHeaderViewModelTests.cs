using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The folders panel header's add-folder command: the folder the user picks is added as a root
    /// folder of the library, a cancelled browser adds nothing.
    /// </summary>
    public class RepositoriesPanelHeaderViewModelTests
    {
        [Fact]
        public void AddFolderCommand_AddsThePickedFolderAsRootFolder()
        {
            var folder = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "assets-library"));
            var folderBrowser = new Mock<IFolderBrowserDialog>();
            folderBrowser.SetupSequence(d => d.ShowDialog(It.IsAny<FolderBrowserDialogOptions>()))
                         .Returns(FolderBrowserDialogResult.WithDirectoryPath(folder))
                         .Returns(FolderBrowserDialogResult.Canceled());
            var applicationService = new Mock<IRepositoriesApplicationService>();
            applicationService.Setup(s => s.AddRootRepositoriesAsync(It.IsAny<IEnumerable<DirectoryPath>>())).Returns(Task.CompletedTask);
            var header = new RepositoriesPanelHeaderViewModel(folderBrowser.Object, applicationService.Object);

            header.AddRootRepositoriesCommand.Execute(null);
            header.AddRootRepositoriesCommand.Execute(null);

            applicationService.Verify(s => s.AddRootRepositoriesAsync(It.Is<IEnumerable<DirectoryPath>>(paths => paths.SequenceEqual(new[] { folder }))), Times.Once);
            applicationService.Verify(s => s.AddRootRepositoriesAsync(It.IsAny<IEnumerable<DirectoryPath>>()), Times.Once);
        }
    }
}
