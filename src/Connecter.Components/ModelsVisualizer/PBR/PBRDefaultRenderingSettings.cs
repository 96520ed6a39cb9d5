/*
 * Process-wide defaults for PBR rendering: an environment map path for each built-in environment,
 * a shaderball geometry path, the HDR load mode, the environment lighting mode and the background
 * color. The path fields have no initializer, so they stay null until assigned. Every field but
 * the color can be changed at run time.
 */
using System.Windows.Media;
using Sybelio.FileFormats.Images;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal static class PBRDefaultRenderingSettings
    {
        public static FilePath StudioEnvironmentMapFilePath;
        public static FilePath BallroomEnvironmentMapFilePath;
        public static FilePath GreenwichParkEnvironmentMapFilePath;
        public static FilePath ModernBuildingsNightEnvironmentMapFilePath;
        public static FilePath PiazzaSanMarcoEnvironmentMapFilePath;

        public static FilePath ConnecterShaderballGeometryFilePath;

        /// <summary>
        /// Maps a built-in environment to its map path. PBRRenderingSettingsManager also falls back
        /// to the studio path when the returned path is empty or missing on disk.
        /// </summary>
        public static FilePath GetEnvironmentMapFilePath(BuildInEnvironmentType environmentType)
        {
            switch (environmentType)
            {
                case BuildInEnvironmentType.Studio:
                    return StudioEnvironmentMapFilePath;
                case BuildInEnvironmentType.Ballroom:
                    return BallroomEnvironmentMapFilePath;
                case BuildInEnvironmentType.GreenwichPark:
                    return GreenwichParkEnvironmentMapFilePath;
                case BuildInEnvironmentType.ModernBuildingsNight:
                    return ModernBuildingsNightEnvironmentMapFilePath;
                case BuildInEnvironmentType.PiazzaSanMarco:
                    return PiazzaSanMarcoEnvironmentMapFilePath;
                // Any enum value without a case gets the studio map.
                default:
                    return StudioEnvironmentMapFilePath;
            }
        }

        public static HdrLoadMode HdrLoadMode = HdrLoadMode.HighResolution;
        public static EnvironmentLightingMode EnvironmentLightingMode = EnvironmentLightingMode.Auto;
        /// <summary>
        /// A dark gray with equal red, green and blue values of 36.
        /// </summary>
        public static readonly Color BackgroundColor = Color.FromRgb(36, 36, 36);
    }
}
