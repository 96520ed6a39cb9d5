using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The workspaces screen the start opens on a first run: it lists the known workspaces and
    /// creates a personal or a shared workspace in the folder the user picks, which then becomes
    /// active.
    /// </summary>
    public class WorkspacesManagementViewModelTests
    {
        [Fact]
        public async Task ListsKnownWorkspacesAndCreatesAPersonalWorkspaceInThePickedFolder()
        {
            var known = new Mock<IWorkspace>();
            known.Setup(w => w.DisplayName).Returns("studio-assets");
            known.Setup(w => w.WorkspaceType).Returns(WorkspaceType.Personal);
            var created = new Mock<IWorkspace>().Object;
            var folder = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "new-workspace"));

            var personal = new Mock<IPersonalWorkspaceManager>();
            personal.Setup(m => m.GetAllWorkspacesAsync()).ReturnsAsync(new[] { known.Object });
            personal.Setup(m => m.CreateNewWorkspaceAsync(folder.FullPath, It.IsAny<int>(), It.IsAny<int>())).ReturnsAsync(created);
            personal.Setup(m => m.SetStartupWorkspaceAsync(created)).Returns(Task.CompletedTask);
            var serverless = new Mock<IServerlessTeamworkWorkspaceManager>();
            serverless.Setup(m => m.GetAllWorkspacesAsync()).ReturnsAsync(new IWorkspace[0]);
            var hosted = new Mock<IHostedTeamworkWorkspaceManager>();
            hosted.Setup(m => m.GetActiveUserAsync()).ReturnsAsync((IHostedTeamworkWorkspaceUser)null);
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.Invoke(It.IsAny<System.Action>())).Callback((System.Action a) => a());
            var folderBrowser = new Mock<IFolderBrowserDialog>();
            folderBrowser.Setup(d => d.ShowDialog(It.IsAny<FolderBrowserDialogOptions>()))
                         .Returns(FolderBrowserDialogResult.WithDirectoryPath(folder));
            var mediator = new Mock<IMessageMediator>();

            // Services the listing and the creation do not use are not given.
            var viewModel = new WorkspacesManagementViewModel(null, mediator.Object, dispatcher.Object,
                new Mock<ISettingsManager>().Object, folderBrowser.Object, new Mock<IWindowLifetimeService>().Object,
                null, null, null, null, null, personal.Object, serverless.Object, hosted.Object);
            await viewModel.LoadTask;

            Assert.Equal(new[] { "studio-assets" }, viewModel.RecentWorkspaces.Select(w => w.WorkspacePath));
            Assert.Equal("( Personal )", viewModel.RecentWorkspaces[0].WorkspaceType);

            var closed = false;
            viewModel.CloseRequest.Raised += (s, e) => closed = true;
            viewModel.CreatePersonalWorkspaceCommand.Execute(null);

            personal.Verify(m => m.SetStartupWorkspaceAsync(created), Times.Once);
            mediator.Verify(m => m.SendMessage(It.Is<ActivateWorkspaceMessage>(msg => msg.Workspace == created)), Times.Once);
            Assert.True(closed);
        }

        [Fact]
        public async Task CreatesASharedWorkspaceInThePickedFolderUnderTheConnectionNameAndPasswordAsked()
        {
            var created = new Mock<IWorkspace>().Object;
            var folder = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "team-share"));

            var personal = new Mock<IPersonalWorkspaceManager>();
            personal.Setup(m => m.GetAllWorkspacesAsync()).ReturnsAsync(new IWorkspace[0]);
            var serverless = new Mock<IServerlessTeamworkWorkspaceManager>();
            serverless.Setup(m => m.GetAllWorkspacesAsync()).ReturnsAsync(new IWorkspace[0]);
            serverless.Setup(m => m.CreateNewWorkspaceAsync(folder.FullPath, "ada", "secret")).ReturnsAsync(created);
            serverless.Setup(m => m.SetStartupWorkspaceAsync(created)).Returns(Task.CompletedTask);
            var hosted = new Mock<IHostedTeamworkWorkspaceManager>();
            hosted.Setup(m => m.GetActiveUserAsync()).ReturnsAsync((IHostedTeamworkWorkspaceUser)null);
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.Invoke(It.IsAny<System.Action>())).Callback((System.Action a) => a());
            var folderBrowser = new Mock<IFolderBrowserDialog>();
            folderBrowser.Setup(d => d.ShowDialog(It.IsAny<FolderBrowserDialogOptions>()))
                         .Returns(FolderBrowserDialogResult.WithDirectoryPath(folder));
            var presenter = new Mock<ITeamworkManagementPresenterService>();
            presenter.Setup(p => p.ShowSetupNewWorkspaceDialog()).Returns(SetupNewWorkspaceDialogResult.Successful("ada", "secret"));
            var mediator = new Mock<IMessageMediator>();

            var viewModel = new WorkspacesManagementViewModel(null, mediator.Object, dispatcher.Object,
                new Mock<ISettingsManager>().Object, folderBrowser.Object, new Mock<IWindowLifetimeService>().Object,
                null, null, presenter.Object, null, null, personal.Object, serverless.Object, hosted.Object);
            await viewModel.LoadTask;

            var closed = false;
            viewModel.CloseRequest.Raised += (s, e) => closed = true;
            viewModel.CreateSharedWorkspaceCommand.Execute(null);

            serverless.Verify(m => m.SetStartupWorkspaceAsync(created), Times.Once);
            personal.Verify(m => m.SetStartupWorkspaceAsync(It.IsAny<IWorkspace>()), Times.Never);
            mediator.Verify(m => m.SendMessage(It.Is<ActivateWorkspaceMessage>(msg => msg.Workspace == created)), Times.Once);
            Assert.True(closed);
        }
    }
}
