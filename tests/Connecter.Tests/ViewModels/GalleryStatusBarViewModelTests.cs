using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The status bar's Details toggle starts as last saved and is saved at shutdown.
    /// </summary>
    public class GalleryStatusBarViewModelTests
    {
        [Fact]
        public void DetailsToggle_StartsFromShowDetailsPanel_AndIsSavedAtShutdown()
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.ShowDetailsPanel).Returns(true);
            var mediator = new MessageMediator(null);
            var viewModel = new GalleryStatusBarViewModel(Mock.Of<IDispatcherService>(),
                                                          mediator,
                                                          new Mock<ICurrentStateService> { DefaultValue = DefaultValue.Mock }.Object,
                                                          settings.Object);

            mediator.SendMessage("ApplicationFullyInitializedMessage");
            Assert.True(UIState.Instance.IsFileDetailsPanelVisible);

            viewModel.ToggleShowFileDetailsCommand.Execute(null);
            mediator.SendMessage("ApplicationIsShuttingDownMessage");

            Assert.False(UIState.Instance.IsFileDetailsPanelVisible);
            settings.VerifySet(s => s.ShowDetailsPanel = false);
        }
    }
}
