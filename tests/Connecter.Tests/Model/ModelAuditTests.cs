using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Composition;
using Connecter.DataAccess;
using sybelio.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Items.DynamicSubsets;
using Connecter.Serialization.JSON;
using Connecter.Services;
using Connecter.Model.Tags;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Jobs of the model core followed through the built code (audit).
    /// </summary>
    public class ModelAuditTests
    {
        /// <summary>
        /// A workspace whose commands keep their writes pending until SaveChanges, as the
        /// workspace's object contexts do (the store gives a new row its ID on save).
        /// </summary>
        private class Store
        {
            public readonly List<TagEntity> Rows = new List<TagEntity>();
            private readonly List<TagEntity> mAdded = new List<TagEntity>();
            private readonly List<TagEntity> mDeleted = new List<TagEntity>();
            public readonly Mock<IWorkspaceServiceProvider> Workspace = new Mock<IWorkspaceServiceProvider>();

            public Store()
            {
                var tags = new Mock<ITagsDataProvider>();
                tags.Setup(t => t.Add(It.IsAny<TagEntity>())).Callback((TagEntity e) => mAdded.Add(e));
                tags.Setup(t => t.Delete(It.IsAny<IEnumerable<TagEntity>>())).Callback((IEnumerable<TagEntity> e) => mDeleted.AddRange(e));
                tags.Setup(t => t.FindByIDs(It.IsAny<IEnumerable<long>>(), It.IsAny<TagQueryOptions>()))
                    .Returns((IEnumerable<long> ids, TagQueryOptions o) => Rows.Where(r => ids.Contains(r.ID)).ToArray());
                var command = new Mock<IWorkspaceCommandContext>();
                command.Setup(c => c.GetDataProvider<ITagsDataProvider>()).Returns(tags.Object);
                command.Setup(c => c.GetDataProvider<ITagAttributesDataProvider>()).Returns(new Mock<ITagAttributesDataProvider>().Object);
                command.Setup(c => c.SaveChanges()).Callback(Save);

                Workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Func<IWorkspaceCommandContext, TagEntity>>()))
                    .Returns((WorkspaceCommandOptions o, Func<IWorkspaceCommandContext, TagEntity> f) =>
                    {
                        var result = f(command.Object);
                        if (o.HasFlag(WorkspaceCommandOptions.SaveChanges)) command.Object.SaveChanges();
                        return Task.FromResult(result);
                    });
                Workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                    .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) =>
                    {
                        a(command.Object);
                        if (o.HasFlag(WorkspaceCommandOptions.SaveChanges)) command.Object.SaveChanges();
                        return Task.CompletedTask;
                    });
            }

            private void Save()
            {
                foreach (var row in mAdded)
                {
                    typeof(TagEntity).GetProperty("ID").SetValue(row, (long)Rows.Count + 1);
                    Rows.Add(row);
                }
                Rows.RemoveAll(mDeleted.Contains);
                mAdded.Clear();
                mDeleted.Clear();
            }
        }

        [Fact]
        public async Task NewTagsAreStoredWithTheirOwnIDs_AndADeletedTagLeavesTheStore()
        {
            var store = new Store();
            var tree = new TagsTree();
            var factory = new ItemsFactory(new ItemsCache(), new FileSystem(), null, new ItemAttributesContainer(), store.Workspace.Object);
            var transactions = new TransactionManager();
            Func<string, Task<ITag>> add = name => new AddNewTagAction(tree, factory, transactions, store.Workspace.Object, null,
                new AddNewTagActionParams(Guid.NewGuid(), name, null)).ExecuteAsync();

            var wood = await add("wood");
            var metal = await add("metal");

            Assert.NotSame(wood, metal);
            Assert.Equal(new[] { "wood", "metal" }, store.Rows.Select(r => r.Name));
            Assert.Equal(store.Rows.Select(r => r.ID), new[] { wood.ID, metal.ID });
            Assert.Equal(2, tree.GetRootTags().Count());

            await new DeleteTagAction(tree, transactions, store.Workspace.Object, new DeleteTagActionParams((Tag)wood)).ExecuteAsync();

            Assert.Equal(new[] { "metal" }, store.Rows.Select(r => r.Name));
            Assert.Equal(new[] { metal }, tree.GetRootTags());
        }
            [Fact]
        public async Task SavedSearchInSelectedTags_KeepsItsTagsWhenLoadedBack()
        {
            new InitializeCustomSerializersInitialiationAction(null).Execute();
            var saved = new DynamicSubsetData("w", new SearchInSelectedTagsDynamicSubsetSource("w", new long[] { 3, 4 }),
                StackingSettings.Disabled, new ItemSortingState(false, new SorterState("name", SortMode.Ascending)),
                new ItemsFilterState[0], new AdditionalItemsFiltersSettingsState());
            var entity = new DynamicSubsetEntity(JSONSerializer.Instance.SerializeToString(saved));
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Func<IWorkspaceQueryContext, IEnumerable<DynamicSubsetEntity>>>()))
                .Returns(Task.FromResult<IEnumerable<DynamicSubsetEntity>>(new[] { entity }));
            var container = new DynamicSubsetsContainer();
            IDynamicSubset loaded = null;
            container.EntitiesLoaded += (s, e) => loaded = e.Value.Single();

            await new LoadDynamicSubsetsAction(container, workspace.Object).ExecuteAsync();

            Assert.Equal("w", loaded.Source.SearchString());
            Assert.Equal(new long[] { 3, 4 }, loaded.Source.TagIDs());
        }
            [Fact]
        public async Task DefaultIconOnASubtag_IsKeptStoredWhileAParentAppliesItsIconToSubtags()
        {
            var child = new Tag(2, Guid.NewGuid(), "chairs", 1);
            var parent = new Tag(1, Guid.NewGuid(), "furniture", 1, new BaseItem[0], new[] { child });
            var parentIcon = TagAttribute.Create(parent, TagAttributeKeys.Icon);
            parentIcon.Value = TagAttributesSerializer.Serialize(new TagIcon("StarIconGeometry", true));
            var stored = new Mock<ITagAttributesDataProvider>();
            stored.Setup(a => a.FindAttribute(1, TagAttributeKeys.Icon)).Returns(parentIcon);
            stored.Setup(a => a.AddOrUpdateAttribute(child, TagAttributeKeys.Icon, It.IsAny<string>()))
                .Returns((ITag t, int k, string v) => { var a = TagAttribute.Create(t, k); a.Value = v; return a; });
            stored.Setup(a => a.DeleteAttributes(child, TagAttributeKeys.Icon)).Returns(new TagAttribute[0]);
            var query = new Mock<IWorkspaceQueryContext>();
            query.Setup(q => q.GetDataProvider<IReadOnlyTagAttributesDataProvider>()).Returns(stored.Object);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<ITagAttributesDataProvider>()).Returns(stored.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceQueryAsync(It.IsAny<Func<IWorkspaceQueryContext, bool>>()))
                .Returns((Func<IWorkspaceQueryContext, bool> f) => Task.FromResult(f(query.Object)));
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<Func<IWorkspaceCommandContext, It.IsAnyType>>()))
                .Returns(new InvocationFunc(call =>
                {
                    var result = ((Delegate)call.Arguments[0]).DynamicInvoke(command.Object);
                    return typeof(Task).GetMethod("FromResult").MakeGenericMethod(call.Method.ReturnType.GetGenericArguments()[0]).Invoke(null, new[] { result });
                }));

            await new UpdateTagIconAction(new TransactionManager(), workspace.Object,
                new UpdateTagIconActionParams(child, new TagIcon(TagsSettings.DefaultIconID, false), false)).ExecuteAsync();

            stored.Verify(a => a.DeleteAttributes(child, TagAttributeKeys.Icon), Times.Never());
            stored.Verify(a => a.AddOrUpdateAttribute(child, TagAttributeKeys.Icon, It.IsAny<string>()));
            Assert.Equal(TagsSettings.DefaultIconID, child.Icon.IconID);
        }
            [Fact]
        public async Task ReorderingRootTags_KeepsEachOnceInTheRootTags_AndASubtagMovedToTheRootsJoinsThem()
        {
            var transactions = new TransactionManager();
            var tree = new TagsTree();
            var roots = new RootTagsContainer();
            var child = new Tag(13, Guid.NewGuid(), "chairs", 1);
            var wood = new Tag(11, Guid.NewGuid(), "wood", 1, new BaseItem[0], new[] { child });
            var metal = new Tag(12, Guid.NewGuid(), "metal", 2);
            await transactions.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, tx => tree.LoadRootTags(tx, new ITag[] { wood, metal }));

            await transactions.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, tx => { tree.MoveTag(tx, metal, wood, true); });

            Assert.Equal(new ITag[] { metal, wood }, tree.GetRootTags().OrderBy(t => t.OrderingPriority));
            Assert.Equal(2, roots.Count);

            await transactions.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, tx => { tree.MoveTag(tx, child, wood, false); });

            Assert.Equal(new ITag[] { metal, wood, child }, roots.OrderBy(t => t.OrderingPriority));
        }
            [Fact]
        public async Task SearchInAllTags_IsSuppliedToTheGalleryThroughTheTagsSearchAction()
        {
            var mediator = new Mock<IMessageMediator>();
            var ended = new TaskCompletionSource<bool>();
            mediator.Setup(m => m.SendMessage(MediatorNotificationMessages.ItemsSupplyEnded)).Callback(() => ended.TrySetResult(true)).Returns(true);
            var settings = new Mock<ISettingsManager> { DefaultValue = DefaultValue.Mock };
            var state = new Mock<ICurrentStateService> { DefaultValue = DefaultValue.Mock };
            state.SetupProperty(s => s.CurrentItemsContainer);
            state.Setup(s => s.ItemsMode).Returns(ItemsSupplyMode.SearchInAllTags);
            state.Setup(s => s.ItemsSupplyType).Returns(ItemsSupplyType.SearchInTags);
            state.Setup(s => s.ItemsSearchString).Returns("chair");
            var typeSystem = new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock };
            var tagsSearch = new SearchItemsInTagsSupplyActionDescriptor(typeSystem.Object, settings.Object, new RootTagsContainer(), new Mock<IImageFilesManager>().Object);
            new ItemsSupplyManager(new IItemsSupplyActionDescriptor[] { tagsSearch }, state.Object, mediator.Object).Initialize();

            state.Raise(s => s.CurrentAtomicStateChanged += null, state.Object, new AtomicStateChangedEventArgs(false, null, null));
            await ended.Task;

            Assert.NotNull(state.Object.CurrentItemsContainer);
            mediator.Verify(m => m.SendMessage(MediatorNotificationMessages.ItemsSupplyStarted));
        }

        public class UIThreadDispatcher
        {
            [Export]
            public IDispatcherService Dispatcher { get; } = Mock.Of<IDispatcherService>(d => d.IsApplicationDispatcherThread());
        }

        /// <summary>
        /// "Show files in subtags" turned off for the shown tag, or on its parent applied on its
        /// children: the tag's setter raises ShowFilesInSubtagsChanged on commit, the shown tag's
        /// action no longer fits and the manager supplies the tag again (a new container). The
        /// handler runs on the UI thread (ExecuteOnUIThread), here the test's through a dispatcher
        /// that says it is there.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ShowFilesInSubtagsTurnedOff_SuppliesTheShownTagAgain(bool onParent)
        {
            CompositionContainerInitializer.ApplyComposer(Mock.Of<IComposer>(c => c.InitializeContainer() == new TypeCatalog(typeof(UIThreadDispatcher))));
            var wood = new Tag(1, Guid.NewGuid(), "wood", 1);
            var materials = new Tag(2, Guid.NewGuid(), "materials", 1, new BaseItem[0], new[] { wood });
            var state = new Mock<ICurrentStateService> { DefaultValue = DefaultValue.Mock };
            state.SetupProperty(s => s.CurrentItemsContainer);
            state.Setup(s => s.ItemsMode).Returns(ItemsSupplyMode.Normal);
            state.Setup(s => s.ItemsSupplyType).Returns(ItemsSupplyType.Tags);
            state.Setup(s => s.TagsSelection.SelectedTags).Returns(new ITag[] { wood });
            var tags = new ItemsFromTagsSupplyActionDescriptor(new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock }.Object, new Mock<ISettingsManager> { DefaultValue = DefaultValue.Mock }.Object);
            var manager = new ItemsSupplyManager(new IItemsSupplyActionDescriptor[] { tags }, state.Object, new Mock<IMessageMediator>().Object);
            manager.Initialize();
            state.Raise(s => s.CurrentAtomicStateChanged += null, state.Object, new AtomicStateChangedEventArgs(false, null, null));
            var shown = state.Object.CurrentItemsContainer;

            await new TransactionManager().ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, tx => (onParent ? materials : wood).SetShowFilesInSubtags(tx, onParent ? ShowFilesInSubtagsData.DisabledWithApplyOnChildren : ShowFilesInSubtagsData.Disabled));
            manager.ReleaseResources();
            CompositionContainerInitializer.ApplyComposer(null);

            Assert.NotNull(shown);
            Assert.NotSame(shown, state.Object.CurrentItemsContainer);
        }

        /// <summary>
        /// The folder copy stops at Cancel: it opens no loading dialog and reaches no repositories
        /// manager (none is given; its interface holds a WPF colour, so no stand-in loads here).
        /// </summary>
        [Fact]
        public async Task CancelOnTheCopyWorkspaceDataQuestion_CopiesNoFolder()
        {
            var dialog = new Mock<IMessageDialog>();
            dialog.Setup(d => d.SendWorkAsync(It.IsAny<Func<IMessageDialog, MessageDialogResult>>(), It.IsAny<System.Windows.Threading.DispatcherPriority>()))
                  .Returns(Task.FromResult(MessageDialogResult.Cancel));
            var loading = new Mock<ILoadingDialogPresenterService>();
            var options = new CopyMoveRepositoryOptions(CopyMoveAction.Copy, false, true, false, RevolveConflictingRepositoryStrategy.None);

            await new Connecter.Model.Items.CopyMoveFiles.CopyOrMoveRepositoryToNewParentAction(dialog.Object, null, loading.Object,
                new Connecter.Model.Items.CopyMoveFiles.CopyOrMoveFolderToNewParentActionParams(new Mock<IRepository>().Object,
                    Connecter.IO.DirectoryPath.Create(System.IO.Path.GetTempPath()), options)).ExecuteAsync();

            Assert.Empty(loading.Invocations);
            dialog.Verify(d => d.SendWorkAsync(It.IsAny<Func<IMessageDialog, MessageDialogResult>>(), It.IsAny<System.Windows.Threading.DispatcherPriority>()), Times.Once());
        }

        /// <summary>
        /// Two files with differing descriptions get a new text, and the user answers No to the
        /// overwrite warning: neither file's description is written.
        /// </summary>
        [Fact]
        public void NoOnTheOverwriteDescriptionsWarning_WritesNoDescription()
        {
            var chair = new Mock<IBaseItem>();
            chair.Setup(i => i.Description).Returns("a chair");
            var table = new Mock<IBaseItem>();
            table.Setup(i => i.Description).Returns("a table");
            var items = new Mock<IItemsManager>();
            var dialog = new Mock<IMessageDialog>();
            dialog.Setup(d => d.ShowDialog(It.IsAny<MessageDialogOptions>())).Returns(MessageDialogResult.No);
            var permissions = new Mock<IPermissionsManager>();
            permissions.Setup(p => p.HasPermissionsFor(It.IsAny<string>())).Returns(true);
            var input = new Mock<ITextInputDialog>();
            input.Setup(d => d.ShowDialog(It.IsAny<TextInputDialogOptions>())).Returns(TextInputDialogResult.WithText("furniture"));

            new EditItemDescription(items.Object, null, dialog.Object, permissions.Object, input.Object)
                .Execute(ItemsContextMenuCommandContext.ForKeyPress(chair.Object, new[] { chair.Object, table.Object }));

            items.Verify(m => m.SetItemDescriptionAsync(It.IsAny<IBaseItem>(), It.IsAny<string>()), Times.Never());
        }
    }
}
