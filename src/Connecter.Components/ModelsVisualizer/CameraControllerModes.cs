/*
 * Display names of the two camera controller modes, as string constants.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal static class CameraControllerModes
    {
        public const string Max = "3ds Max Orbit";
        public const string Orbit = "Orbit";
    }
}
