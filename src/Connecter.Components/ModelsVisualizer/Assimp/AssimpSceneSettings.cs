/*
 * Default camera field of view and default light rotations about the X and Y axes for Assimp
 * scenes.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal static class AssimpSceneSettings
    {
        public const float DefaultCameraFOV = 45;
        public const float DefaultLightRotationAroundXAxis = -10;
        public const float DefaultLightRotationAroundYAxis = -15;
    }
}
