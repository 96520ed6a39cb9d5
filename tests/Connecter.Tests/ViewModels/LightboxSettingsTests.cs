using Connecter.ViewModels.Lightbox;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The lightbox shows images on a transparent background unless the saved setting turned it
    /// off.
    /// </summary>
    public class LightboxSettingsTests
    {
        [Theory]
        [InlineData(null, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void UseTransparency_FollowsTheSavedSetting(bool? saved, bool expected)
        {
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(m => m.TryGetSettingValueJSON(It.IsAny<ushort>(), It.IsAny<LightboxSettingsDTO>()))
                           .Returns(saved.HasValue ? new LightboxSettingsDTO { UseTransparency = saved.Value } : null);

            var settings = new LightboxSettings(settingsManager.Object);

            Assert.Equal(expected, settings.UseTransparency);
        }
    }
}
