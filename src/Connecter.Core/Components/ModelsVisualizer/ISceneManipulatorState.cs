namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Saved state of a scene manipulator (camera, light or environment controller).
    /// </summary>
    public interface ISceneManipulatorState
    {
    }
}
