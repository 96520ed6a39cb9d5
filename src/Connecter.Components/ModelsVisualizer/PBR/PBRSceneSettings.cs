/*
 * Settings for the PBR preview scene. Only ForQuality can create them, since the constructor is
 * private and the setters are too. ForQuality fixes the sphere geometry and diffuse light, takes
 * the field of view from the caller and gets the SBS output size from the rendering quality.
 */
namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBRSceneSettings
    {
        public static PBRSceneSettings ForQuality(RenderingQuality renderingQuality, float cameraFOV)
        {
            return new PBRSceneSettings()
            {
                SphereRadius = 1.0f,
                SphereSegmentsCount = 128,
                DiffuseLightColor = 1.0f,
                CameraFOV = cameraFOV,
                SBSOutputSize = SBSRenderingQualityService.GetTextureSize(renderingQuality)
            };
        }

        private PBRSceneSettings()
        {
        }

        public float SphereRadius { get; private set; }

        public int SphereSegmentsCount { get; private set; }

        public float DiffuseLightColor { get; private set; }

        public float CameraFOV { get; private set; }

        public Sybelio.FileFormats.Substance.SBSImageSize SBSOutputSize { get; private set; }
    }
}
