/*
 * Builds the fixed sphere, light and output-size values for a PBR scene from a quality level and a
 * field of view. The private constructor means instances come only from ForQuality.
 */
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRSceneSettings
    {
        #region Properties

        public float SphereRadius
        {
            get;
            private set;
        }
        
        public int SphereSegmentsCount
        {
            get;
            private set;
        }
        
        public float DiffuseLightColor
        {
            get;
            private set;
        }

        public float CameraFOV
        {
            get;
            private set;
        }

        public SBSImageSize SBSOutputSize
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        private PBRSceneSettings()
        {

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Every level starts with radius 4096, 128 segments and a diffuse value of 250. Low lowers
        /// the radius to 1024 and uses 512x512 output. Mid, High and VeryHigh keep the radius and
        /// use 1024, 2048 and 4096 output. Any other quality leaves SBSOutputSize at its default
        /// value. For example, High gives radius 4096 with 2048x2048 output.
        /// </summary>
        public static PBRSceneSettings ForQuality(PbrRenderingQuality renderingQuality, float cameraFOV)
        {
            PBRSceneSettings settings = new PBRSceneSettings();
            settings.SphereRadius = 4096;
            settings.SphereSegmentsCount = 128;
            settings.DiffuseLightColor = 250;

            if (renderingQuality == PbrRenderingQuality.Low)
            {
                settings.SphereRadius = 1024;
                settings.SBSOutputSize = SBSImageSize.Size512x512;
            }
            else if (renderingQuality == PbrRenderingQuality.Mid)
            {
                settings.SBSOutputSize = SBSImageSize.Size1024x1024;
            }
            else if (renderingQuality == PbrRenderingQuality.High)
            {
                settings.SBSOutputSize = SBSImageSize.Size2048x2048;
            }
            else if (renderingQuality == PbrRenderingQuality.VeryHigh)
            {
                settings.SBSOutputSize = SBSImageSize.Size4096x4096;
            }

            settings.CameraFOV = cameraFOV;

            return settings;
        }

        #endregion
    }
}
