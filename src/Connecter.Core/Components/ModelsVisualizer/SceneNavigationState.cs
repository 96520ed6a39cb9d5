/*
 * Groups the light, camera and environment states. Unlike those states, its properties are
 * settable and any of them may be null.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class SceneNavigationState
    {
        public LightControllerState LightControllerState { get; set; }

        public CameraControllerState CameraControllerState { get; set; }

        public EnvironmentControllerState EnvironmentControllerState { get; set; }
    }
}
