using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The search box's "in all of the selected tags" mode (MainAreaViewModel: GlobalSearchMode.InSelectedTagsIntersection,
    /// ItemsSupplyMode.InSelectedTagsIntersection) through the tags search action that the items supply creates for it.
    /// </summary>
    public class SearchModesTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "search-modes-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public async Task SearchInTheIntersectionOfTheSelectedTags_IsASearch_AndFindsOnlyItemsInEachOfThem()
        {
            Directory.CreateDirectory(mFolder);
            var factory = new BaseItemFactory(new FileSystem());
            BaseItem Item(string name)
            {
                File.WriteAllText(Path.Combine(mFolder, name), "v 0 0 0");
                return factory.CreateBaseItemFor(FilePath.Create(Path.Combine(mFolder, name)));
            }
            var inBoth = Item("chair_oak_steel.obj");
            var woodOnly = Item("chair_pine.obj");
            var oak = new Tag(3, Guid.NewGuid(), "oak", 1, new[] { inBoth }, new Tag[0]);
            var wood = new Tag(1, Guid.NewGuid(), "wood", 1, new[] { woodOnly }, new[] { oak });
            var metal = new Tag(2, Guid.NewGuid(), "metal", 2, new[] { inBoth }, new Tag[0]);

            // the state service enters only search modes (CanEnterSearchMode; it holds WPF colours, so it cannot run here)
            Assert.True(ItemsSupplyMode.InSelectedTagsIntersection.IsSearchMode());
            var settings = new Mock<ISettingsManager> { DefaultValue = DefaultValue.Mock };
            var state = new Mock<ICurrentStateService> { DefaultValue = DefaultValue.Mock };
            state.Setup(s => s.ItemsMode).Returns(ItemsSupplyMode.InSelectedTagsIntersection);
            state.Setup(s => s.ItemsSearchString).Returns("chair");
            state.Setup(s => s.ItemsSearchOptions).Returns(new ItemsSearchOptions());
            state.Setup(s => s.TagsSelection.SelectedTags).Returns(new ITag[] { wood, metal });

            var descriptor = new SearchItemsInTagsSupplyActionDescriptor(new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock }.Object,
                settings.Object, new RootTagsContainer(), new Mock<IImageFilesManager>().Object);
            var action = descriptor.Create(state.Object);
            action.Initialize();
            IItemsContainer supplied = null;
            var done = new TaskCompletionSource<bool>();
            action.SupplyItems(new SupplySubscription<IItemsContainer>((id, c) => supplied = c,
                onEndSupply: id => done.TrySetResult(true),
                onErrorWhileSupplying: (id, ex) => done.TrySetException(ex),
                onCanceled: id => done.TrySetCanceled()));
            await done.Task;

            Assert.Equal(new[] { "chair_oak_steel.obj" }, supplied.Select(r => r.Result.FilePath.FileName.ToString()));
        }
    }
}
