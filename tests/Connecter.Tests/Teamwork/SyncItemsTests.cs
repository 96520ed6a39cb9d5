using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Teamwork;
using Connecter.Teamwork.Items;
using Moq;
using sybelio.IO;
using Xunit;
using TransationType = Connecter.Model.TransationType;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Another user's rating and tagging of a catalogued asset, applied by the ItemsSynchronizer
    /// to this instance's catalogue.
    /// </summary>
    public class SyncItemsTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "sync-items-" + Guid.NewGuid().ToString("N"));

        public SyncItemsTests()
        {
            Directory.CreateDirectory(mFolder);
            File.WriteAllText(Path.Combine(mFolder, "chair.obj"), "v 0 0 0");
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public async Task AnotherUsersRatingAndTaggingOfACataloguedAssetAreApplied()
        {
            var fileSystem = new FileSystem();
            var workspace = new Mock<IWorkspaceServiceProvider>();
            var cache = new ItemsCache();
            var typeSystem = new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock };
            var factory = new ItemsFactory(cache, fileSystem, typeSystem.Object, new ItemAttributesContainer(), workspace.Object);
            var transactions = new TransactionManager();
            var container = new CataloguedItemsContainer();
            var tree = new Connecter.Model.Tags.TagsTree();
            var wood = new Tag(1, Guid.NewGuid(), "wood", 1);
            var chair = new BaseItemFactory(fileSystem).CreateBaseItemFor(Path.Combine(mFolder, "chair.obj").ToFilePath());
            cache.TryAddItem(chair);
            var chairGuid = Guid.NewGuid();
            using (var tx = await transactions.StartTransationAsync(TransationType.Exclusive))
            {
                chair.Catalogue(tx, 7, chairGuid, "a chair", ItemRating.OneStar);
                container.AddItems(tx, new[] { chair });
                tree.AddNewTag(tx, wood, null);
                tx.Commit();
            }
            var moduleState = new Mock<ITeamworkModuleState>();
            moduleState.Setup(s => s.ActiveWorkspace).Returns(new Mock<IServerlessTeamworkWorkspace>().Object);
            var synchronizer = new ItemsSynchronizer(tree, fileSystem, cache, factory, moduleState.Object, transactions,
                new Mock<IItemsFeedbackManager>().Object, container, workspace.Object, new Mock<ICachedFileInfoDataProvider>().Object,
                new Mock<ICustomPropertyDefinitionsContainer>().Object);
            var ann = WorkspaceEventOriginator.User(2, "Ann");
            // the stored asset and tag record the events the workspace stores with the change
            var storedChair = new ItemEntity(chair.FilePath, "a chair", ItemRating.OneStar);
            typeof(ItemEntity).GetProperty("Guid").SetValue(storedChair, chairGuid.ToString());
            var storedWood = new TagEntity(wood.Guid.ToString(), "wood", null, 1);
            WorkspaceEventsRegistry.ClearEvents();
            storedChair.ChangeRating(ItemRating.ThreeStars);
            storedWood.TagItem(storedChair);
            var rated = WorkspaceEventsRegistry.GetEvents().OfType<ItemRatingChangedWorkspaceEvent>().Single();
            var tagged = WorkspaceEventsRegistry.GetEvents().OfType<ItemsAddedToCategoryWorkspaceEvent>().Single();
            WorkspaceEventsRegistry.ClearEvents();

            await synchronizer.HandleEventAsync(new WorkspaceEventData(ann, false, rated));
            await synchronizer.HandleEventAsync(new WorkspaceEventData(ann, false, tagged));

            Assert.Equal(ItemRating.ThreeStars, chair.ItemRating);
            Assert.Contains(chair, wood.TaggedItems);
        }
    }
}
