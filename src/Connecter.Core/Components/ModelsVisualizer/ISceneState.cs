namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// State of a loaded scene that a renderer can give back to restore the scene when it is
    /// loaded again (what it holds depends on the renderer).
    /// </summary>
    public interface ISceneState
    {
    }
}
