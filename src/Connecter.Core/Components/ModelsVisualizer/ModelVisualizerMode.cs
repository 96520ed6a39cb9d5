/*
 * Whether the visualizer shows static geometry or plays an animation.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum ModelVisualizerMode
    {
        ShowGeometry,
        PlayAnimation
    }
}
