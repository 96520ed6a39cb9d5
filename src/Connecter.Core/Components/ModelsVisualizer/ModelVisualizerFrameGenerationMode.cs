/*
 * How the visualizer emits frames: overwriting a single frame, or streaming them.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum ModelVisualizerFrameGenerationMode
    {
        OverwriteFrame,
        Stream
    }
}
