/*
 * Stores the video player's volume and saves it as JSON through a component settings provider
 * under a fixed numeric key. Default starts the volume at 0.5. EnsureValuesAreCorrect forces the
 * volume into the range 0 to 1, and the provider never calls it itself.
 */
using System.Runtime;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Components.VideoPlayer
{
    public class VideoPlayerSettings
    {
        public static VideoPlayerSettings Default()
        {
            return new VideoPlayerSettings
            {
                VolumeValue = 0.5f
            };
        }

        public double VolumeValue { get; set; }

        /// <summary>
        /// Clamps the volume, so -0.2 becomes 0 and 1.5 becomes 1, while 0.7 stays as it is.
        /// </summary>
        public void EnsureValuesAreCorrect()
        {
            if (VolumeValue < 0f)
            {
                VolumeValue = 0.0f;
            }

            if (VolumeValue > 1f)
            {
                VolumeValue = 1.0f;
            }
        }
    }

    public class VideoPlayerSettingsProvider
    {
        private const ushort SETTING_VIDEOSETTINGSJSON = 1;

        private readonly IComponentSettingsProvider mSettingsProvider;

        public VideoPlayerSettings VideoPlayerSettings
        {
            // Both the getter and the setter go through setting key 1, and neither one clamps the
            // volume.
            get => mSettingsProvider.TryGetSettingValueJSON<VideoPlayerSettings>(SETTING_VIDEOSETTINGSJSON);
            set => mSettingsProvider.SetSettingValueJSON(SETTING_VIDEOSETTINGSJSON, value);
        }

        public VideoPlayerSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }
    }
}
