using System;
using System.Collections.Immutable;
using System.Threading;
using Connecter.Components.FilenameAnalizer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels;
using Moq;
using sybelio;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The stacking stage keeps loose items and stacked items apart as the filtering stage adds
    /// and removes items.
    /// </summary>
    public class ItemsViewPipelineItemsStackingStageTests
    {
        [Fact]
        public void ReferencesView_RemovingAStackedItem_TakesItOutOfItsStackOnly()
        {
            var state = new Mock<ICurrentStateService>();
            state.Setup(s => s.ItemsMode).Returns(ItemsSupplyMode.ReferencesView);
            var filtering = new FakeFilteringStage();
            var stage = new ItemsViewPipelineItemsStackingStage(Mock.Of<IDispatcherService>(), Mock.Of<IFilenameAnalizer>(), state.Object, filtering);
            var finished = new AutoResetEvent(false);
            stage.OperationsFinished += (s, e) => finished.Set();
            StackingStateChange last = null;
            stage.Changed += (s, e) => last = e.Value;

            Func<string, ItemSupplyResult> file = name =>
            {
                var item = new Mock<IBaseItem>();
                item.Setup(i => i.FileName).Returns(FileName.Create(name));
                item.Setup(i => i.Equals(It.IsAny<IBaseItem>())).Returns((IBaseItem other) => ReferenceEquals(other, item.Object));
                return new ItemSupplyResult(item.Object);
            };
            ItemSupplyResult scene = file("scene.max"), wood = file("wood.jpg"), stone = file("stone.jpg");
            wood.AddReferencingItem(scene.Result);
            stone.AddReferencingItem(scene.Result);

            var all = ImmutableArray.Create(scene, wood, stone);
            filtering.Send(ItemsViewPipelineFilteringStageItemsChange.WithAddedItems(all, all));
            Assert.True(finished.WaitOne(TimeSpan.FromSeconds(10)));
            ItemsStack stack = Assert.Single(last.AddedStacks);

            filtering.Send(ItemsViewPipelineFilteringStageItemsChange.WithRemovedItems(ImmutableArray.Create(scene, wood), ImmutableArray.Create(stone)));
            Assert.True(finished.WaitOne(TimeSpan.FromSeconds(10)));

            Assert.Equal(new[] { scene, wood }, stack.Items);
        }

        // The filtering stage's interface is internal, so it is stood in for by hand.
        private class FakeFilteringStage : IItemsViewPipelineFilteringStage
        {
            public event ObjectChangeEventHandler<IBaseItem> ItemChanging;
            public event ObjectChangeEventHandler<IBaseItem> ItemChanged;
            public event ObjectChangeEventHandler<FileDescription> FileDescriptionChanged;
            public event ObjectChangeEventHandler<FileFormatData> FileFormatDataChanged;
            public event SingleValueArgsEventHandler<ItemsViewPipelineFilteringStageItemsChange> ItemsChanged;

            public void Initialize() { }

            public void Send(ItemsViewPipelineFilteringStageItemsChange change)
            {
                ItemsChanged(this, new SingleValueEventArgs<ItemsViewPipelineFilteringStageItemsChange>(change));
            }
        }
    }
}
