/*
 * Immutable scene manipulator state holding a single environment rotation value set at
 * construction.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class EnvironmentControllerState : ISceneManipulatorState
    {
        public EnvironmentControllerState(float environmentRotation)
        {
            EnvironmentRotation = environmentRotation;
        }

        public float EnvironmentRotation { get; private set; }
    }
}
