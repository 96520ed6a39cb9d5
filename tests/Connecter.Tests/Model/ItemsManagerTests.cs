using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The jobs as the program runs them through the exported items manager (IItemsManager):
    /// the items of a folder are catalogued against the stored catalogue, searched by name through
    /// the search supply action, and tagged and untagged in memory and in the workspace store.
    /// </summary>
    public class ItemsManagerTests : IDisposable
    {
        private readonly string mFolder;
        private readonly Mock<IWorkspaceServiceProvider> mWorkspace = new Mock<IWorkspaceServiceProvider>();
        private readonly Mock<IItemsDataProvider> mItemsData = new Mock<IItemsDataProvider>();
        private readonly Mock<ITagsDataProvider> mTagsData = new Mock<ITagsDataProvider>();
        private readonly ItemsFactory mFactory;
        private readonly CataloguedItemsContainer mCatalogued = new CataloguedItemsContainer();
        private readonly ItemsManager mManager;

        public ItemsManagerTests()
        {
            mFolder = Path.Combine(Path.GetTempPath(), "model-manager-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mFolder);
            File.WriteAllText(Path.Combine(mFolder, "chair.obj"), "v 0 0 0");
            File.WriteAllText(Path.Combine(mFolder, "armchair.obj"), "v 0 0 0");
            File.WriteAllBytes(Path.Combine(mFolder, "wood.png"), new byte[] { 1, 2, 3 });

            // the workspace store: reads (queries) and writes (commands) over the mocked providers
            var query = new Mock<IWorkspaceQueryContext>();
            query.Setup(q => q.GetDataProvider<IReadOnlyItemsDataProvider>()).Returns(mItemsData.Object);
            var attributes = new Mock<IReadOnlyItemAttributesDataProvider>();
            attributes.Setup(p => p.GetAll()).Returns(Enumerable.Empty<ItemAttribute>());
            query.Setup(q => q.GetDataProvider<IReadOnlyItemAttributesDataProvider>()).Returns(attributes.Object);
            mItemsData.Setup(p => p.GetItemTagLinks()).Returns(Enumerable.Empty<ItemTagLink>());
            mWorkspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Action<IWorkspaceQueryContext>>()))
                .Returns((Action<IWorkspaceQueryContext> a) => { a(query.Object); return Task.CompletedTask; });

            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<IItemsDataProvider>()).Returns(mItemsData.Object);
            command.Setup(c => c.GetDataProvider<ITagsDataProvider>()).Returns(mTagsData.Object);
            mWorkspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });

            var fileSystem = new FileSystem();
            var itemAttributes = new ItemAttributesContainer();
            var typeSystem = new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock };
            var cache = new ItemsCache();
            mFactory = new ItemsFactory(cache, fileSystem, typeSystem.Object, itemAttributes, mWorkspace.Object);

            mManager = new ItemsManager(cache, fileSystem, mFactory, new Mock<IPermissionsManager>().Object,
                new Mock<ICachedFileInfoDataProvider>().Object, new Mock<IMaxFilesManager>().Object,
                new Mock<IC4dFilesManager>().Object, new Mock<IRevitFilesReader>().Object, mWorkspace.Object,
                new TransactionManager(), itemAttributes, mCatalogued, new Mock<IConcurrencyManager>().Object,
                new ItemsActionExecutionManager(new Mock<IDispatcherService>().Object, Enumerable.Empty<IItemsActionExecutionPolicy>()),
                new Mock<IItemPathChangeService>().Object, new Mock<ICachedRevitFileInfoDataProvider>().Object);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private static ItemEntity StoredEntity(string path, long id)
        {
            var entity = new ItemEntity(path.ToFilePath(), "stored", ItemRating.ThreeStars);
            typeof(ItemEntity).GetProperty("ID").SetValue(entity, id);
            return entity;
        }

        private async Task<IBaseItem[]> EnumerateFolderAsync()
        {
            var found = new List<IBaseItem>();
            var options = new RepositoryEnumerationOptions(false, FilesFilter.FromString("*.obj;*.png"), FilesFilter.FromString(""));
            await mManager.EnumerateItemsFromRepositoryAsync(mFolder.ToDirectoryPath(), options, CancellationToken.None,
                items => { lock (found) found.AddRange(items); });
            return found.OrderBy(i => i.FilePath.FullPath).ToArray();
        }

        [Fact]
        public async Task TheItemsOfAFolderComeWithTheStoredCatalogueApplied()
        {
            mItemsData.Setup(p => p.GetAll(It.IsAny<ItemLoadOptions>()))
                .Returns(new[] { StoredEntity(Path.Combine(mFolder, "chair.obj"), 7) });

            await mManager.LoadCataloguedItemsAsync();
            var items = await EnumerateFolderAsync();

            Assert.Equal(new[] { "armchair.obj", "chair.obj", "wood.png" }, items.Select(i => i.FilePath.FileName.ToString()));
            var chair = items[1];
            Assert.True(chair.IsCatalogued);
            Assert.Equal(7, chair.ID);
            Assert.Same(chair, mCatalogued.EnumerateItems().Single());
            Assert.False(items[0].IsCatalogued);
            Assert.False(items[2].IsCatalogued);
        }

        [Fact]
        public async Task TaggingThroughTheManagerCataloguesAndLinksTheItemInMemoryAndInTheStore_UntaggingUnlinksBoth()
        {
            mItemsData.Setup(p => p.GetAll(It.IsAny<ItemLoadOptions>())).Returns(Enumerable.Empty<ItemEntity>());
            await mManager.LoadCataloguedItemsAsync();
            var wood = (await EnumerateFolderAsync()).Single(i => i.FilePath.FileName.ToString() == "wood.png");

            var tag = new Tag(3, Guid.NewGuid(), "textures", 0);
            var tagEntity = new TagEntity("textures", null, 0);
            typeof(TagEntity).GetProperty("ID").SetValue(tagEntity, 3L);
            mTagsData.Setup(p => p.FindByIDs(It.IsAny<IEnumerable<long>>(), It.IsAny<TagQueryOptions>())).Returns(new[] { tagEntity });
            mTagsData.Setup(p => p.FindByID(3, It.IsAny<TagQueryOptions>())).Returns(tagEntity);
            // the store gives a new item entity its ID when it is added
            mItemsData.Setup(p => p.Add(It.IsAny<ItemEntity>()))
                .Callback((ItemEntity e) => typeof(ItemEntity).GetProperty("ID").SetValue(e, 21L));

            var result = await mManager.TagItemsAsync(new[] { wood }, tag);

            Assert.Equal(new[] { wood }, result.Items);
            Assert.True(wood.IsCatalogued);
            Assert.Equal(21, wood.ID);
            Assert.Contains(tag, wood.GetTags());
            Assert.Equal(21, tagEntity.TaggedItems.Single().ID);

            // tagging again changes nothing
            Assert.Empty((await mManager.TagItemsAsync(new[] { wood }, tag)).Items);

            await mManager.UntagItemsAsync(new[] { wood }, tag);

            Assert.False(wood.HasTags);
            Assert.Empty(tag.TaggedItems);
            Assert.Empty(tagEntity.TaggedItems);
        }

        [Fact]
        public async Task SearchingTheFoldersByNameSuppliesOnlyTheItemsWhoseNameMatches()
        {
            mItemsData.Setup(p => p.GetAll(It.IsAny<ItemLoadOptions>())).Returns(Enumerable.Empty<ItemEntity>());
            await mManager.LoadCataloguedItemsAsync();

            var typeSystem = new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock };
            typeSystem.Setup(t => t.GlobalFileTypesList).Returns("*.obj;*.png");
            var settings = new Mock<ISettingsManager> { DefaultValue = DefaultValue.Mock };
            settings.Setup(s => s.GlobalFolderNamesIgnoreList).Returns("");

            // the root folders as the folder panel holds them (interfaces only: the Repository class
            // holds a WPF colour, which mono cannot load)
            var folder = new Mock<IRepository>();
            folder.Setup(r => r.DirectoryPath).Returns(mFolder.ToDirectoryPath());
            var roots = new Mock<IRootRepositoriesContainer>();
            roots.Setup(r => r.GetEnumerator()).Returns(() => new List<IRepository> { folder.Object }.GetEnumerator());

            var action = new SearchItemsInAllRepositoriesSupplyAction(typeSystem.Object, new FileSystem(), mManager, settings.Object,
                roots.Object, new Mock<IImageFilesManager>().Object, "chair", new ItemsSearchOptions());
            action.Initialize();

            IItemsContainer supplied = null;
            var done = new TaskCompletionSource<bool>();
            var subscription = new SupplySubscription<IItemsContainer>((id, c) => supplied = c,
                onEndSupply: id => done.TrySetResult(true),
                onErrorWhileSupplying: (id, ex) => done.TrySetException(ex),
                onCanceled: id => done.TrySetCanceled());
            action.SupplyItems(subscription);
            await done.Task;

            Assert.True(action.IsCompleted);
            Assert.Equal(new[] { "armchair.obj", "chair.obj" },
                supplied.Select(r => r.Result.FilePath.FileName.ToString()).OrderBy(n => n));
        }
    }
}
