using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// A tag write runs in a model transaction; TransactionManager reverts what was not committed
    /// and publishes domain events only on commit, so the write must keep its change and announce it.
    /// </summary>
    public class ModelFixTransactionTests
    {
        [Fact]
        public async Task RenamingATagKeepsTheNewNameInMemoryAndInTheStoreAndAnnouncesIt()
        {
            var tag = new Tag(3, Guid.NewGuid(), "wood", 0);
            var entity = new TagEntity("wood", null, 0);
            var tags = new Mock<ITagsDataProvider>();
            tags.Setup(p => p.FindByID(3, It.IsAny<TagQueryOptions>())).Returns(entity);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<ITagsDataProvider>()).Returns(tags.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });

            TagNameChanged published = null;
            MessageBus.RegisterEventHandler<TagNameChanged>(e => { if (e.Tag == tag) published = e; });

            await new RenameTagAction(new TransactionManager(), workspace.Object, new RenameTagActionParams(tag, "oak")).ExecuteAsync();

            Assert.Equal("oak", entity.Name);
            Assert.Equal("oak", tag.Name);
            Assert.NotNull(published);
            Assert.Equal("wood", published.OldName);
        }

        [Fact]
        public void CodeThatWaitsForASecondTransactionRightAfterTheFirstIsAdmittedGetsIt()
        {
            var manager = new TransactionManager();
            var second = manager.StartTransationAsync(TransationType.Concurrent)
                .ContinueWith(first => manager.StartTransationAsync(TransationType.Concurrent).Wait(5000),
                    TaskContinuationOptions.ExecuteSynchronously);

            Assert.True(second.Wait(10000));
            Assert.True(second.Result);
        }
    }
}
