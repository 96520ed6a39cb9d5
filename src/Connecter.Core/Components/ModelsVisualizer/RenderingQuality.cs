/*
 * Rendering quality levels, ordered from Low (value 0) to VeryHigh (value 3).
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum RenderingQuality
    {
        Low,
        Mid,
        High,
        VeryHigh
    }
}
