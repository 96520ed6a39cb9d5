/*
 * Immutable scene manipulator state pairing a light state with the light's rotation matrix,
 * referenced from SceneNavigationState.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class LightControllerState : ISceneManipulatorState
    {
        public LightControllerState(LightState lightState, Matrix4DTO lightRotationMatrix)
        {
            this.LightState = lightState;
            LightRotationMatrix = lightRotationMatrix;
        }

        public LightState LightState { get; private set; }

        public Matrix4DTO LightRotationMatrix { get; private set; }
    }
}
