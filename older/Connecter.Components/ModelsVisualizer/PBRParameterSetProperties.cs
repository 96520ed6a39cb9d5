/*
 * Holds constant parameter keys for camera field of view, background colour and a custom HDR file
 * path.
 */
using Connecter.Model;

namespace Connecter.Model.ModelsVisualizer
{
    static class PBRParameterSetProperties
    {
        public const string CameraFOV = "CameraFOV";
        public const string BackgroundColor = "BackgroundColor";
        public const string CustomHDRFilePath = "CustomHDRFilePath";
    }
}
