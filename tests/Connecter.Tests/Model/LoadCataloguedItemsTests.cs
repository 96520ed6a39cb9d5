using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The catalogue load reads the stored items in one model transaction; what it loads must stay
    /// and be announced once the transaction ends (TransactionManager publishes domain events only
    /// on commit and reverts anything not committed).
    /// </summary>
    public class LoadCataloguedItemsTests : IDisposable
    {
        private readonly string mFolder;

        public LoadCataloguedItemsTests()
        {
            mFolder = Path.Combine(Path.GetTempPath(), "model-load-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mFolder);
            File.WriteAllText(Path.Combine(mFolder, "chair.obj"), "v 0 0 0");
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public async Task TheStoredItemsStayCataloguedInTheContainerAfterTheLoad()
        {
            var path = Path.Combine(mFolder, "chair.obj");
            var entity = new ItemEntity(path.ToFilePath(), "a chair", ItemRating.ThreeStars);
            typeof(ItemEntity).GetProperty("ID").SetValue(entity, 7L);

            var items = new Mock<IReadOnlyItemsDataProvider>();
            items.Setup(p => p.GetAll(It.IsAny<ItemLoadOptions>())).Returns(new[] { entity });
            items.Setup(p => p.GetItemTagLinks()).Returns(Enumerable.Empty<ItemTagLink>());
            var attributes = new Mock<IReadOnlyItemAttributesDataProvider>();
            attributes.Setup(p => p.GetAll()).Returns(Enumerable.Empty<ItemAttribute>());
            var query = new Mock<IWorkspaceQueryContext>();
            query.Setup(q => q.GetDataProvider<IReadOnlyItemsDataProvider>()).Returns(items.Object);
            query.Setup(q => q.GetDataProvider<IReadOnlyItemAttributesDataProvider>()).Returns(attributes.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Action<IWorkspaceQueryContext>>()))
                .Returns((Action<IWorkspaceQueryContext> a) => { a(query.Object); return Task.CompletedTask; });

            var itemAttributes = new ItemAttributesContainer();
            var typeSystem = new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock };
            var factory = new ItemsFactory(new ItemsCache(), new FileSystem(), typeSystem.Object, itemAttributes, workspace.Object);
            var container = new CataloguedItemsContainer();

            CataloguedItemsLoaded published = null;
            MessageBus.RegisterEventHandler<CataloguedItemsLoaded>(e => published = e, EventRegistrationOptions.OneTime);

            await new LoadCataloguedItemsAction(factory, new TransactionManager(), workspace.Object, itemAttributes, container).ExecuteAsync();

            var loaded = container.EnumerateItems().Single();
            Assert.True(container.AreItemsLoaded);
            Assert.True(loaded.IsCatalogued);
            Assert.Equal(7, loaded.ID);
            Assert.Equal("a chair", loaded.Description);
            // the load's event goes out only with the commit
            Assert.Same(loaded, published.Items.Single());
        }
    }
}
