using System.ComponentModel;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Teamwork;
using Connecter.Teamwork.DataAccess;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Whether folder colours are shared with the team (the route the RepositoriesSynchronizer
    /// and the permissions read), as the preference sets it.
    /// </summary>
    public class SyncRouteTests
    {
        [Fact]
        public void FolderColoursAreSharedUntilTheUserKeepsThemLocal()
        {
            var moduleState = new Mock<ITeamworkModuleState>();
            moduleState.Setup(s => s.ActiveWorkspace).Returns(new Mock<IServerlessTeamworkWorkspace>().Object);
            moduleState.SetupProperty(s => s.RepositoryAttributesRoute, AttributesRoute.Default);
            var settings = new Mock<IComponentSettingsProvider>();
            var configurator = new RepositoryAttributesRouteConfigurator(moduleState.Object, settings.Object);

            // no choice stored yet
            Assert.Equal(AppComponentInitResult.Keep, configurator.Initialize());
            Assert.Equal(AttributesDestination.Shared, moduleState.Object.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color));
            Assert.True(configurator.UseSharedRepositoryColor);

            configurator.UseSharedRepositoryColor = false;

            Assert.Equal(AttributesDestination.Local, moduleState.Object.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color));
            Assert.False(configurator.UseSharedRepositoryColor);
            settings.Verify(s => s.SetBoolValue(1, false), Times.Once());
        }

        [Fact]
        public void FolderColoursStaySharedAfterAWorkspaceSwitchWhenNoChoiceIsStored()
        {
            var moduleState = new Mock<ITeamworkModuleState>();
            moduleState.Setup(s => s.ActiveWorkspace).Returns(new Mock<IServerlessTeamworkWorkspace>().Object);
            moduleState.SetupProperty(s => s.RepositoryAttributesRoute, AttributesRoute.Default);
            var configurator = new RepositoryAttributesRouteConfigurator(moduleState.Object, new Mock<IComponentSettingsProvider>().Object);
            configurator.Initialize();

            moduleState.Raise(s => s.PropertyChanged += null, new PropertyChangedEventArgs(nameof(ITeamworkModuleState.ActiveWorkspace)));

            Assert.Equal(AttributesDestination.Shared, moduleState.Object.RepositoryAttributesRoute.GetDestinationFor(RepositoryAttributeKeys.Color));
            Assert.True(configurator.UseSharedRepositoryColor);
        }
    }
}
