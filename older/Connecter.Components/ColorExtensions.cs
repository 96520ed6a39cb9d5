/*
 * Turns a WPF byte color into the normalized float colors Assimp uses, as a four-component or a
 * three-component value.
 */
using Assimp;
using FilePreviewGeneratorLibrary;
using Colors = System.Windows.Media.Colors;
using WinMedia = System.Windows.Media;

namespace Connecter.Model
{
    internal static class ColorExtensions
    {
        public static Color4D ToAssimpColor(this WinMedia.Color color)
        {
            // Each byte channel is divided by 255 to give a 0..1 float, so 128 becomes about
            // 0.502. The WPF alpha byte is not passed on.
            return new Color4D(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
        }

        public static Color3D ToAssimpColor3D(this WinMedia.Color color)
        {
            return new Color3D(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
        }
    }
}
