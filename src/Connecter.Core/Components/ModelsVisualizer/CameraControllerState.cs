/*
 * Immutable snapshot of a camera mode and a camera state, used as one of the scene manipulator
 * states grouped in SceneNavigationState.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class CameraControllerState : ISceneManipulatorState
    {
        public CameraControllerState(CameraMode cameraMode, CameraState cameraState)
        {
            this.CameraMode = cameraMode;
            this.CameraState = cameraState;
        }

        public CameraMode CameraMode { get; private set; }

        public CameraState CameraState { get; private set; }
    }
}
