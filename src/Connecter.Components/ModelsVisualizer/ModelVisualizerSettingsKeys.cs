/*
 * Distinct ushort keys 0 through 11 for model visualizer settings; a new setting needs an unused
 * number, such as 12.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal static class ModelVisualizerSettingsKeys
    {
        /// <summary>
        /// The Assimp and Substance visualizer version keys are 0 and 8, mixed in with the other
        /// settings.
        /// </summary>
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
        public const ushort HdrLoadMode = 10;
        public const ushort EnvironmentLightingMode = 11;
    }
}
