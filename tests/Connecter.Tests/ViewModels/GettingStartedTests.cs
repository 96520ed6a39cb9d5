using System.Collections.Generic;
using System.Linq;
using Connecter.Components.ModelsVisualizer;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Tooltips;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The getting-started hints (GettingStartedViewModel, created with the main window): a hint
    /// closed with its X is stored as viewed, and Help → Reset Tooltips (the "ResetTooltips"
    /// message MainAreaViewModel sends) stores every hint as not viewed again.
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
    }
}
