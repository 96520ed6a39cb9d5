using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.Teamwork;
using Connecter.Teamwork.Tags;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Another user's tag changes, read back from the workspace's events, applied by the
    /// TagsSynchronizer to this instance's tag tree in the model's own transactions.
    /// </summary>
    public class SyncTagsTests
    {
        private static TagEntity StoredTag(Guid guid, long id, string name, TagEntity parent)
        {
            var entity = new TagEntity(guid.ToString(), name, parent, 0);
            typeof(TagEntity).GetProperty("ID").SetValue(entity, id);
            return entity;
        }

        private static WorkspaceEventData FromAnotherUser(IWorkspaceEvent evnt)
        {
            return new WorkspaceEventData(WorkspaceEventOriginator.User(2, "Ann"), false, evnt);
        }

        // the event the stored tag just recorded, as the workspace stores it with the change
        private static T Raised<T>() where T : IWorkspaceEvent
        {
            var evnt = WorkspaceEventsRegistry.GetEvents().OfType<T>().Last();
            WorkspaceEventsRegistry.ClearEvents();
            return evnt;
        }

        [Fact]
        public async Task AnotherUsersNewChildTagIsAddedRenamedGivenAnIconAndRemoved()
        {
            var logosGuid = Guid.NewGuid();
            var brandGuid = Guid.NewGuid();
            var storedLogos = StoredTag(logosGuid, 1, "Logos", null);
            var storedBrand = StoredTag(brandGuid, 2, "Brand", storedLogos);
            var brandAdded = Raised<CategoryAddedWorkspaceEvent>();

            var tags = new Mock<ITagsDataProvider>();
            tags.Setup(t => t.FindByGuid(brandGuid, It.IsAny<TagQueryOptions>())).Returns(storedBrand);
            var tagAttributes = new Mock<ITagAttributesDataProvider>();
            var query = new Mock<IWorkspaceQueryContext>();
            query.Setup(q => q.GetDataProvider<ITagsDataProvider>()).Returns(tags.Object);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<ITagAttributesDataProvider>()).Returns(tagAttributes.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Func<IWorkspaceQueryContext, TagEntity>>()))
                .Returns((Func<IWorkspaceQueryContext, TagEntity> f) => Task.FromResult(f(query.Object)));
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });

            var transactions = new TransactionManager();
            var tree = new TagsTree();
            var logos = new Tag(1, logosGuid, "Logos", 1);
            using (var tx = await transactions.StartTransationAsync(TransationType.Exclusive))
            {
                tree.AddNewTag(tx, logos, null);
                tx.Commit();
            }
            var factory = new ItemsFactory(new ItemsCache(), new FileSystem(), null, new ItemAttributesContainer(), workspace.Object);
            var synchronizer = new TagsSynchronizer(tree, factory, new ConcurrencyManager(), transactions, workspace.Object);

            await synchronizer.HandleEventAsync(FromAnotherUser(brandAdded));
            storedBrand.ChangeName("Brands");
            await synchronizer.HandleEventAsync(FromAnotherUser(Raised<CategoryChangedWorkspaceEvent>()));
            // as the tag-attribute providers write an icon change
            await synchronizer.HandleEventAsync(FromAnotherUser(new CategoryChangedWorkspaceEvent(brandGuid.ToString(), "Icon", "{\"IconID\":\"star\",\"ApplyOnChildren\":false}")));

            var brand = tree.TryGetTagByGuid(brandGuid);
            Assert.Same(logos, brand.Parent);
            Assert.Contains(brand, logos.Children);
            // the synchronizer's transactions keep what they apply
            Assert.Equal("Brands", brand.Name);
            Assert.Equal("star", brand.Icon.IconID);

            await synchronizer.HandleEventAsync(FromAnotherUser(new CategoryRemovedWorkspaceEvent(brandGuid.ToString(), "Brands")));

            Assert.Null(tree.TryGetTagByGuid(brandGuid));
            Assert.Empty(logos.Children);
            tagAttributes.Verify(a => a.CleanupAttributes(brandGuid), Times.Once());
        }
    }
}
