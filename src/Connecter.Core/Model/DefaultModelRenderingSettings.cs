using System.Windows.Media;

namespace Connecter.Model
{
    /// <summary>Contains default settings for model rendering.</summary>
    public static class DefaultModelRenderingSettings
    {
        /// <summary>Default camera FOV.</summary>
        public const float CameraFOV = 45.0f;

        /// <summary>Default shaing mode.</summary>
        public static readonly ShadingMode ShadingMode = ShadingMode.Smooth;

        /// <summary>Default wireframe color.</summary>
        public static readonly Color WireframeColor = Color.FromRgb(255, 0, 0);

        /// <summary>Default background color.</summary>
        public static readonly Color BackgroundColor = Color.FromRgb(153, 153, 153);

        /// <summary>Default ambient color.</summary>
        public static readonly Color AmbientColor = Color.FromRgb(155, 155, 155);
    }
}
