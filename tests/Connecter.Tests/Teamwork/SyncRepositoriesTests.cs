using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.Repositories;
using Moq;
using Xunit;
using TransationType = Connecter.Model.TransationType;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// A library folder another user removed from a shared-folder workspace, taken out of this
    /// instance's folder tree by the RepositoriesSynchronizer, with its local attributes.
    /// </summary>
    public class SyncRepositoriesTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "sync-repositories-" + Guid.NewGuid().ToString("N"));

        public SyncRepositoriesTests()
        {
            Directory.CreateDirectory(Path.Combine(mFolder, "Models"));
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public async Task AFolderAnotherUserRemovedLeavesTheTreeAndItsLocalAttributesAreCleared()
        {
            var models = DirectoryPath.Create(Path.Combine(mFolder, "Models"));
            var roots = new Mock<IReadOnlyRootRepositoriesDataProvider>();
            roots.Setup(r => r.ExistsWithPath(models)).Returns(false);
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

            var transactions = new TransactionManager();
            var tree = new RepositoriesTree();
            using (var tx = await transactions.StartTransationAsync(TransationType.Exclusive))
            {
                tree.AddNewRootRepository(tx, Repository.CreateRoot(models, false));
                tx.Commit();
            }
            var synchronizer = new RepositoriesSynchronizer(new Connecter.Model.Tags.TagsTree(), new ItemsCache(), null, tree, moduleState.Object,
                null, workspace.Object, transactions, new Mock<ICachedFileInfoDataProvider>().Object);

            await synchronizer.HandleEventAsync(new WorkspaceEventData(WorkspaceEventOriginator.User(2, "Ann"), false,
                new RepositoryRemovedWorkspaceEvent(true, models.FullPath)));

            Assert.Null(tree.TrGetRepository(models));
            Assert.Empty(tree.GetRootRepositories());
            repositoryAttributes.Verify(a => a.DeleteAttributes(models, true), Times.Once());
            itemAttributes.Verify(a => a.DeleteAttributesFromRepository(models, true), Times.Once());
        }
    }
}
