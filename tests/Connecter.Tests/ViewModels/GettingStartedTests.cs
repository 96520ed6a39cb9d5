using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Components.ModelsVisualizer;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Tooltips;
using Connecter.ViewModels;
using Connecter.ViewModels.Tooltips;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The getting-started hints (GettingStartedViewModel, created with the main window): a hint
    /// closed with its X is stored as viewed, and Help → Reset Tooltips (the "ResetTooltips"
    /// message MainAreaViewModel sends) stores every hint as not viewed again; a tile's hint
    /// follows the selection to another file and its X then ends it.
    /// </summary>
    public class GettingStartedTests
    {
        [Fact]
        public void ResetTooltips_MakesAClosedHintShowAgain()
        {
            var store = new Dictionary<ushort, bool>();
            var settings = new Mock<IComponentSettingsProvider>();
            settings.Setup(s => s.TryGetBoolValue(It.IsAny<ushort>(), It.IsAny<bool>()))
                    .Returns((ushort key, bool fallback) => store.TryGetValue(key, out var value) ? value : fallback);
            settings.Setup(s => s.SetBoolValue(It.IsAny<ushort>(), It.IsAny<bool>()))
                    .Callback((ushort key, bool value) => store[key] = value);
            var mediator = new MessageMediator(null);
            var viewModel = new GettingStartedViewModel(mediator,
                                                        Mock.Of<IItemTypeSystem>(),
                                                        settings.Object,
                                                        new Mock<ICurrentStateService> { DefaultValue = DefaultValue.Mock }.Object,
                                                        Mock.Of<IItemsFiltersManager>(),
                                                        Mock.Of<IModelsVisualizerPresenterService>(),
                                                        new ITooltip[0],
                                                        new ITooltipGroup[0]);

            viewModel.CloseIntersetTagsTooltipCommand.Execute(null);
            Assert.False(store[GettingStartedSettingKeys.IntersectTagsTooltip]);

            mediator.SendMessage("ResetTooltips");

            var keys = typeof(GettingStartedSettingKeys).GetFields().Select(f => (ushort)f.GetValue(null)).ToArray();
            Assert.All(keys, key => Assert.True(store[key]));
        }

        [Fact]
        public void TileHint_FollowsTheSelection_AndItsXEndsIt()
        {
            // The hint's Show/Close messages go out through SendMessageAsync, i.e. the dispatcher's
            // SendWorkAsync<bool>; with a null dispatcher they would fault unseen and never arrive.
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.SendWorkAsync(It.IsAny<Func<bool>>(), It.IsAny<DispatcherPriority>()))
                      .Returns((Func<bool> work, DispatcherPriority p) => Task.FromResult(work()));
            var mediator = new MessageMediator(dispatcher.Object);
            var sent = new BlockingCollection<object>();
            mediator.RegisterHandler<CanShowItemTooltipMessage>(m => m.CanShow = true);
            mediator.RegisterHandler<ShowItemTooltipMessage>(m => sent.Add(m.Item));
            mediator.RegisterHandler<CloseItemTooltipMessage>(m => sent.Add("close"));
            var selection = new Mock<IItemsSelection>();
            var visualizer = new Mock<IModelsVisualizerPresenterService>();
            visualizer.Setup(v => v.CanVisualize(It.IsAny<Connecter.IO.FileExtension>())).Returns(true);
            var tooltip = new Open3dFileInConneterTooltip(Mock.Of<ICurrentStateService>(s => s.ItemsSelection == selection.Object), mediator, visualizer.Object);
            var finished = false;
            tooltip.Finished += (s, e) => finished = true;
            tooltip.Start();
            Func<object> next = () => sent.TryTake(out var m, TimeSpan.FromSeconds(3)) ? m : null;
            Func<IBaseItem> file = () =>
            {
                var item = new Mock<IBaseItem>();
                item.Setup(i => i.Equals(It.IsAny<IBaseItem>())).Returns((IBaseItem other) => ReferenceEquals(other, item.Object));
                return item.Object;
            };
            IBaseItem a = file(), b = file();

            selection.Setup(s => s.SelectedItems).Returns(new[] { new ItemSupplyResult(a) });
            selection.Raise(s => s.ItemsSelectionChanged += null, new ItemsSelectionChangedEventArgs(null));
            Assert.Same(a, next());
            selection.Setup(s => s.SelectedItems).Returns(new[] { new ItemSupplyResult(b) });
            selection.Raise(s => s.ItemsSelectionChanged += null, new ItemsSelectionChangedEventArgs(null));
            Assert.Equal("close", next());
            Assert.Same(b, next());

            mediator.SendMessage(new ItemTooltipClosedMessage(b));
            Assert.True(finished);
        }
    }
}
