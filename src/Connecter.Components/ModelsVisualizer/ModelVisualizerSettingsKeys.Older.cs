/*
 * Numeric keys for stored visualizer settings, and string property names used within PBR parameter
 * sets.
 */
namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Each key is a distinct ushort from 0 to 9; a new key needs an unused value to stay distinct.
    /// </summary>
    internal static class ModelVisualizerSettingsKeys
    {
        public const ushort AssimpVisualizerVersion = 0;

        public const ushort ShowNavigationInfoPanel = 1;

        public const ushort CameraFOV = 2;
        public const ushort WireframeColor = 3;
        public const ushort BackgroundColor = 4;
        public const ushort AmbientColor = 5;
        public const ushort ShadingMode = 6;
        public const ushort FlipYZAxes = 7;

        public const ushort SubstanceVisualizerVersion = 8;

        public const ushort ParameterSets = 9;
    }

    /// <summary>
    /// String property names for a parameter set; two of them share names with numeric keys 2 and 4
    /// above.
    /// </summary>
    internal static class PBRParameterSetProperties
    {
        public const string CameraFOV = "CameraFOV";
        public const string BackgroundColor = "BackgroundColor";

        public const string CustomHDRFilePath = "CustomHDRFilePath";
    }
}
