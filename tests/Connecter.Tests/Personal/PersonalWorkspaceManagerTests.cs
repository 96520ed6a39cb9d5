using System;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Personal;
using Connecter.Personal;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Personal
{
    // The manager's create and activate steps are not run here: creating hands the work to the
    // separate ConnecterWorkspace.exe over a named pipe, and activating opens the workspace
    // through Entity Framework, whose SQLite provider is not served at a usable version. The
    // bundled databases themselves are checked in PersonalWorkspaceResourcesTests.
    public class PersonalWorkspaceManagerTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "personal-manager-tests-" + Guid.NewGuid().ToString("N"));

        public PersonalWorkspaceManagerTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private PersonalWorkspaceManager CreateManager()
        {
            var fileSystem = new FileSystem();
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.LocalPersonalDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "settings")));
            var settingsProviders = new Mock<IWorkspaceSettingsProviderFactory>();
            settingsProviders.Setup(f => f.CreateProvider()).Returns(() => new Mock<IWorkspaceSettingsProvider>().Object);
            return new PersonalWorkspaceManager(fileSystem, new Mock<IDispatcherService>().Object, new Mock<IPersonalModuleState>().Object,
                settingsManager.Object, new Mock<IMessageMediator>().Object, new CommonSettingsProvider(fileSystem), settingsProviders.Object);
        }

        [Fact]
        public void AWorkspaceFolderOpensOnceItsDatabaseIsThereAndIsRememberedUntilDisconnected()
        {
            string folder = Path.Combine(mRoot, "My Assets");
            Directory.CreateDirectory(folder);
            var manager = CreateManager();

            var workspace = (IPersonalWorkspace)manager.GetWorkspaceAsync(folder).Result;
            Assert.False(manager.FolderContainsValidWorkspace(folder));
            Assert.Equal(PersonalWorkspaceStatus.Missing, manager.GetWorkspaceStatusAsync(workspace).Result);
            var refused = Assert.Throws<AggregateException>(() => manager.SetStartupWorkspaceAsync(workspace).Wait());
            Assert.IsType<WorkspaceNotFoundException>(refused.InnerException);
            Assert.False(manager.HasLastUsedWorkspace());

            File.WriteAllBytes(Path.Combine(folder, "default.dcdb"), new byte[0]);
            Assert.True(manager.FolderContainsValidWorkspace(folder));
            Assert.Equal(PersonalWorkspaceStatus.Available, manager.GetWorkspaceStatusAsync(workspace).Result);
            manager.SetStartupWorkspaceAsync(workspace).Wait();

            // A second manager reads the same settings folder, as the next start of the program does.
            var next = CreateManager();
            Assert.True(next.TryGetStartupWorkspace(out var startup));
            Assert.Equal(workspace.WorkspacePath, ((IPersonalWorkspace)startup).WorkspacePath);
            Assert.Equal(new[] { workspace.WorkspacePath }, next.GetAllWorkspacesAsync().Result.Select(w => ((IPersonalWorkspace)w).WorkspacePath));

            next.DisconnectFromWorkspaceAsync(startup).Wait();
            Assert.False(next.HasLastUsedWorkspace());
            Assert.False(CreateManager().HasConnectionsToWorkspaces());
        }
    }
}
