/*
 * Collects default model rendering values: field of view, a 1200 by 900 viewport, smooth shading,
 * red wireframe, grey background, dark ambient colour, full light intensity and no grid.
 */
using System.Drawing;
using Color = System.Windows.Media.Color;

namespace Connecter.Components.ModelsVisualizer
{
    public static class DefaultModelRenderingSettings
    {
        public const float CameraFOV = 45;
        public static readonly Size ViewportSize = new Size(1200, 900);
        public static readonly ShadingMode ShadingMode = ShadingMode.Smooth;
        public static readonly Color WireframeColor = Color.FromRgb(255, 0, 0);
        public static readonly Color BackgroundColor = Color.FromRgb(153, 153, 153);
        public static readonly Color AmbientColor = Color.FromRgb(30, 30, 30);
        public const float LightIntensity = 1.0f;
        public const bool ShowGrid = false;
    }
}
