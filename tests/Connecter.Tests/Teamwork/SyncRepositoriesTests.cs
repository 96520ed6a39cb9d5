using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Teamwork;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.Repositories;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Folders another user removed from a shared-folder workspace while this instance was not
    /// watching: the RepositoriesSynchronizer clears their locally kept attributes, unless the
    /// folder is still a library root in the workspace.
    /// </summary>
    public class SyncRepositoriesTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "sync-repositories-" + Guid.NewGuid().ToString("N"));

        public SyncRepositoriesTests()
        {
            Directory.CreateDirectory(Path.Combine(mFolder, "Models"));
            Directory.CreateDirectory(Path.Combine(mFolder, "Textures"));
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public async Task AMissedRemovalClearsTheFoldersLocalAttributesUnlessItIsStillARoot()
        {
            var models = DirectoryPath.Create(Path.Combine(mFolder, "Models"));
            var textures = DirectoryPath.Create(Path.Combine(mFolder, "Textures"));
            var roots = new Mock<IReadOnlyRootRepositoriesDataProvider>();
            roots.Setup(r => r.ExistsWithPath(models)).Returns(false);
            roots.Setup(r => r.ExistsWithPath(textures)).Returns(true);
            var query = new Mock<IWorkspaceQueryContext>();
            query.Setup(q => q.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>()).Returns(roots.Object);
            var itemAttributes = new Mock<IItemAttributesDataProvider>();
            var repositoryAttributes = new Mock<ILocalRepositoryAttributesDataProvider>();
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<IItemAttributesDataProvider>()).Returns(itemAttributes.Object);
            command.Setup(c => c.GetDataProvider<ILocalRepositoryAttributesDataProvider>()).Returns(repositoryAttributes.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Func<IWorkspaceQueryContext, bool>>()))
                .Returns((Func<IWorkspaceQueryContext, bool> f) => Task.FromResult(f(query.Object)));
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });
            var serverless = new Mock<IServerlessTeamworkWorkspace>();
            serverless.Setup(w => w.WorkspaceType).Returns(WorkspaceType.Teamwork);
            var moduleState = new Mock<ITeamworkModuleState>();
            moduleState.Setup(s => s.ActiveWorkspace).Returns(serverless.Object);
            // the folder tree, items and repositories manager are not reached on this path
            var synchronizer = new RepositoriesSynchronizer(null, null, null, null, moduleState.Object,
                null, workspace.Object, new TransactionManager(), new Mock<ICachedFileInfoDataProvider>().Object);

            await synchronizer.HandleUnobservedEventAsync(new RepositoryRemovedWorkspaceEvent(true, models.FullPath));
            await synchronizer.HandleUnobservedEventAsync(new RepositoryRemovedWorkspaceEvent(true, textures.FullPath));

            repositoryAttributes.Verify(a => a.DeleteAttributes(models, true), Times.Once());
            itemAttributes.Verify(a => a.DeleteAttributesFromRepository(models, true), Times.Once());
            repositoryAttributes.Verify(a => a.DeleteAttributes(textures, It.IsAny<bool>()), Times.Never());
            itemAttributes.Verify(a => a.DeleteAttributesFromRepository(textures, It.IsAny<bool>()), Times.Never());
        }
    }
}
