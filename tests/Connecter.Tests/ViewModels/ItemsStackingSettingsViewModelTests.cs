using Connecter.Model;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The stacking panel starts from the saved settings; settings saved before StackByName
    /// existed take it from EnableStacking.
    /// </summary>
    public class ItemsStackingSettingsViewModelTests
    {
        [Fact]
        public void Initialize_Version0SettingsWithStackingEnabled_StacksByName()
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.StackingSettings).Returns(new StackingSettings { Version = 0, EnableStacking = true });
            var viewModel = new ItemsStackingSettingsViewModel(settings.Object, Mock.Of<ICurrentStateService>());

            viewModel.Initialize();

            Assert.True(viewModel.StackByName);
        }
    }
}
