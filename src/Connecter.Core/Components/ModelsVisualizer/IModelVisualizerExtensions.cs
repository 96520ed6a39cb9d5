/*
 * Supplies a parameterless GeneratePreview overload that calls the visualizer's sized version with
 * System.Drawing's Size.Empty.
 */
using System.Windows.Media.Imaging;
using System.Drawing;

namespace Connecter.Components.ModelsVisualizer
{
    public static class IModelVisualizerExtensions
    {
        public static BitmapSource GeneratePreview(this IModelVisualizer visualizer)
        {
            return visualizer.GeneratePreview(Size.Empty);
        }
    }
}
