using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items.Previews;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Items of a folder made here, catalogued, tagged and given custom previews in the
    /// model's own transactions (TransactionManager: commit keeps, dispose without commit reverts).
    /// </summary>
    public class ItemsModelTests : IDisposable
    {
        private readonly string mFolder;
        private readonly TransactionManager mTransactions = new TransactionManager();
        private readonly BaseItemFactory mFactory = new BaseItemFactory(new FileSystem());

        public ItemsModelTests()
        {
            mFolder = Path.Combine(Path.GetTempPath(), "model-items-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mFolder);
            File.WriteAllText(Path.Combine(mFolder, "chair.obj"), "v 0 0 0");
            File.WriteAllBytes(Path.Combine(mFolder, "wood.png"), new byte[] { 1, 2, 3 });
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private BaseItem[] FolderItems()
        {
            return Directory.GetFiles(mFolder).OrderBy(f => f)
                .Select(f => mFactory.CreateBaseItemFor(f.ToFilePath())).ToArray();
        }

        private static CustomImagePreview Preview(string folder, string name, int index)
        {
            return new CustomImagePreview(index + 1, Guid.NewGuid(), Path.Combine(folder, name).ToFilePath(), name, 64, 64, index);
        }

        /// <summary>The entity as the workspace store gives it back, with the ID the store assigned.</summary>
        private static ItemEntity StoredEntity(string path, long id, string description)
        {
            var entity = new ItemEntity(path.ToFilePath(), description, ItemRating.ThreeStars);
            typeof(ItemEntity).GetProperty("ID").SetValue(entity, id);
            return entity;
        }

        [Fact]
        public async Task TheFactoryCataloguesTheItemsOfAFolderFromTheirStoredEntities()
        {
            var fileSystem = new FileSystem();
            var factory = new ItemsFactory(new ItemsCache(), fileSystem, null, new ItemAttributesContainer(), null);

            var items = factory.CreateNonCataloguedItemsFromFileInfos(fileSystem.EnumerateFileInfos(mFolder)).ToArray();
            Assert.Equal(2, items.Length);
            Assert.All(items, i => Assert.False(i.IsCatalogued));

            var chair = items.Single(i => i.FilePath.FileName.ToString() == "chair.obj");
            var elsewhere = Path.Combine(mFolder, "sub", "lamp.obj");
            BaseItem[] catalogued;
            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                catalogued = factory.CreateItemsFromEntities(tx, new[]
                {
                    StoredEntity(chair.FilePath.FullPath, 11, "a chair"),
                    StoredEntity(elsewhere, 12, "a lamp"),
                }, Enumerable.Empty<ItemTagLink>(), false, false).ToArray();
                tx.Commit();
            }

            // the cached item of the folder is the one catalogued, not a second instance
            Assert.Same(chair, catalogued[0]);
            Assert.True(chair.IsCatalogued);
            Assert.Equal(11, chair.ID);
            Assert.Equal("a chair", chair.Description);
            Assert.Same(chair, factory.GetItemFor(chair.FilePath));
            Assert.True(catalogued[1].IsCatalogued);
            Assert.Equal(elsewhere, catalogued[1].FilePath.FullPath);
            Assert.False(items.Single(i => i != chair).IsCatalogued);
        }

        [Fact]
        public async Task CataloguingNotCommittedIsUndoneAndAMissingFileIsFlagged()
        {
            var item = FolderItems()[0];

            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
                item.Catalogue(tx, 7, Guid.NewGuid(), "desc", ItemRating.OneStar);

            Assert.False(item.IsCatalogued);
            Assert.Equal(ItemRating.None, item.ItemRating);

            var missing = mFactory.CreateBaseItemFor(Path.Combine(mFolder, "gone.obj").ToFilePath());
            Assert.True(missing.IsFileMissingInFS);
        }

        [Fact]
        public async Task TaggingAndUntaggingLinkBothSides()
        {
            var items = FolderItems();
            var tag = new Tag(1, Guid.NewGuid(), "wood", 0);

            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                var result = tag.TagItem(tx, items[0]);
                Assert.Single(result.Items);
                tx.Commit();
            }

            Assert.True(items[0].HasTags);
            Assert.Contains(tag, items[0].GetTags());
            Assert.Contains(items[0], tag.TaggedItems);
            Assert.False(items[1].HasTags);

            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                tag.UntagItem(tx, items[0]);
                tx.Commit();
            }

            Assert.False(items[0].HasTags);
            Assert.DoesNotContain(items[0], tag.TaggedItems);
        }

        [Fact]
        public async Task TaggingNotCommittedIsUndoneAndATagTakesItemsFromItsParent()
        {
            var item = FolderItems()[0];
            var child = new Tag(2, Guid.NewGuid(), "oak", 0);
            var parent = new Tag(1, Guid.NewGuid(), "wood", 0, Enumerable.Empty<BaseItem>(), new[] { child });

            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
                parent.TagItem(tx, item);

            Assert.False(item.HasTags);
            Assert.Empty(parent.TaggedItems);

            var parentChanges = new List<string>();
            parent.PropertyChanged += (s, e) => parentChanges.Add(e.PropertyName);
            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                parent.TagItem(tx, item);
                var result = child.TagItem(tx, item);
                Assert.Contains(result.AffectedTagsInHierarchy, c => c.Tag == parent);
                tx.Commit();
            }

            Assert.Equal(new ITag[] { child }, item.GetTags());
            // The tree's count of the parent covers its child's items.
            Assert.Contains(nameof(ITag.ItemsCountInHierarchy), parentChanges);
        }

        [Fact]
        public async Task CustomPreviewsAreAddedAndReordered()
        {
            var item = FolderItems()[0];
            item.LoadCustomPreviews(Enumerable.Empty<CustomImagePreview>());
            Assert.Equal(ItemPreviewsState.ValidatedNoPreviews, item.PreviewsState);

            var first = Preview(mFolder, "p1.png", 0);
            var second = Preview(mFolder, "p2.png", 1);

            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                item.AddNewCustomPreviews(tx, new[] { first, second });
                tx.Commit();
            }

            Assert.Equal(ItemPreviewsState.HasCustomPreviews, item.PreviewsState);
            Assert.Equal(new IImagePreview[] { first, second }, item.GetImagePreviews().OrderBy(p => p.Index));
            Assert.Same(first, item.MainImagePreview);

            var reordered = new[]
            {
                new CustomImagePreview(second.ID, second.Guid, second.FilePath, "p2.png", 64, 64, 0),
                new CustomImagePreview(first.ID, first.Guid, first.FilePath, "p1.png", 64, 64, 1),
            };
            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                item.SynchronizeCustomPreviews(tx, reordered);
                tx.Commit();
            }

            Assert.Equal(0, second.Index);
            Assert.Equal(1, first.Index);
            Assert.Same(second, item.MainImagePreview);
        }

        [Fact]
        public async Task ItemsMovedWithTheirRenamedFolderAreCheckedAgainstTheDisk()
        {
            var fileSystem = new FileSystem();
            var factory = new ItemsFactory(new ItemsCache(), fileSystem, null, new ItemAttributesContainer(), null);
            var oldFolder = Path.Combine(mFolder, "old");
            var newFolder = Path.Combine(mFolder, "new");
            Directory.CreateDirectory(oldFolder);
            File.WriteAllText(Path.Combine(oldFolder, "lamp.obj"), "v 0 0 0");
            var lamp = factory.CreateNonCataloguedItemsFromFileInfos(fileSystem.EnumerateFileInfos(oldFolder)).Single();

            // the folder is renamed on disk, so the item's old path is gone
            Directory.Move(oldFolder, newFolder);
            lamp.IsFileMissingInFS = true;
            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                factory.ChangeDirectoryPath(tx, oldFolder.ToDirectoryPath(), newFolder.ToDirectoryPath());
                tx.Commit();
            }

            Assert.Equal(Path.Combine(newFolder, "lamp.obj"), lamp.FilePath.FullPath);
            Assert.False(lamp.IsFileMissingInFS);
        }

        [Fact]
        public async Task MovingACustomPreviewReordersTheStoredPreviewsAndTheItems()
        {
            var fileSystem = new FileSystem();
            var factory = new ItemsFactory(new ItemsCache(), fileSystem, null, new ItemAttributesContainer(), null);
            var entity = StoredEntity(Path.Combine(mFolder, "chair.obj"), 11, "a chair");
            entity.Previews.Add(new PreviewEntity(Guid.NewGuid(), Path.Combine(mFolder, "p1.png").ToFilePath(), "p1.png", 64, 64, 0));
            entity.Previews.Add(new PreviewEntity(Guid.NewGuid(), Path.Combine(mFolder, "p2.png").ToFilePath(), "p2.png", 64, 64, 1));

            BaseItem item;
            using (var tx = await mTransactions.StartTransationAsync(TransationType.Exclusive))
            {
                item = factory.CreateItemsFromEntities(tx, new[] { entity }, Enumerable.Empty<ItemTagLink>(), false, false).Single();
                tx.Commit();
            }
            item.LoadCustomPreviews(factory.CreatePreviews(entity.Previews));
            var second = item.GetImagePreviews().OfType<CustomImagePreview>().Single(p => p.Index == 1);

            // the workspace store: the item's stored entity, found by ID
            var itemsData = new Mock<IItemsDataProvider>();
            itemsData.Setup(d => d.FindByID(11, It.IsAny<ItemLoadOptions>())).Returns(entity);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<IItemsDataProvider>()).Returns(itemsData.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Func<IWorkspaceCommandContext, ItemEntity>>()))
                .Returns((WorkspaceCommandOptions o, Func<IWorkspaceCommandContext, ItemEntity> f) => Task.FromResult(f(command.Object)));

            await new ChangeImagePreviewPositionAction(factory, mTransactions, workspace.Object,
                new ChangeImagePreviewPositionActionParams(item, second, 0)).ExecuteAsync();

            Assert.Equal(new[] { "p2.png", "p1.png" }, entity.Previews.OrderBy(p => p.Index).Select(p => p.LocalFileNameEnc));
            Assert.Equal(0, second.Index);
            Assert.Same(second, item.MainImagePreview);
        }

        [Fact]
        public void AStoredItemMovedWithItsFolderKeepsTheNamesBelowTheFolderAsWritten()
        {
            var entity = StoredEntity(Path.Combine(mFolder, "Sub", "Chair.obj"), 11, "a chair");
            var moved = Path.Combine(mFolder, "Moved");

            entity.ReplaceDirectoryPath(DirectoryPath.Create(mFolder), DirectoryPath.Create(moved));

            Assert.Equal(Path.Combine(moved, "Sub", "Chair.obj"), entity.FullPath);
        }

        /// <summary>
        /// Remove all previews, then its redo stopped at once from the background processes: the
        /// stop cancels the redo's own token source. The item has no previews, so no previews
        /// manager is reached (its interface holds WPF bitmaps, so no stand-in loads here).
        /// </summary>
        [Fact]
        public async Task StoppingTheRedoOfRemoveAllPreviews_StopsItWithoutAnError()
        {
            var item = FolderItems()[0];
            item.LoadNativePreview(null);
            item.LoadCustomPreviews(Enumerable.Empty<CustomImagePreview>());
            var dialog = new Mock<IMessageDialog>();
            dialog.Setup(d => d.SendWorkAsync(It.IsAny<Func<MessageDialogResult>>(), It.IsAny<System.Windows.Threading.DispatcherPriority>()))
                  .Returns(Task.FromResult(MessageDialogResult.Yes));
            var processes = new Mock<Connecter.Extensibility.IBackgroundProcessesManager>();
            var runs = 0;
            Task stop = null;
            processes.Setup(p => p.RegisterProcess(It.IsAny<Connecter.Extensibility.IBackgroundProcess>()))
                     .Callback((Connecter.Extensibility.IBackgroundProcess p) => { if (++runs == 2) stop = p.StopAsync(); });
            var action = new Connecter.Model.Items.ItemPreviews.RemoveAllImagePreivewsFromItemsAction(new FileSystem(), new Mock<IUndoManager>().Object,
                new Mock<IItemsManager>().Object, dialog.Object, null, new Mock<IPopupNotificationsQueue>().Object, processes.Object,
                new Connecter.Model.Items.AddPreviewsSettingManager(new Mock<Connecter.Messaging.IMessageMediator>().Object, null),
                new Connecter.Model.Items.RemoveAllImagePreviewsFromItemsParams(new[] { item }), DirectoryPath.Create(mFolder));

            await action.ExecuteAsync();
            await ((IUndoAction)action).RedoAsync();

            Assert.Equal(2, runs);
            await stop;
        }
    }
}
