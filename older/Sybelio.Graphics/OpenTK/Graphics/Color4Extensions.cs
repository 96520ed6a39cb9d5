/*
 * Extension methods for OpenTK Color4. The sRGB and linear conversions are handed to
 * ColorSpaceConverter, ToVector3 drops alpha, and ToOpenTKColor turns WPF byte colors into floats
 * from 0 to 1.
 */
namespace OpenTK.Graphics
{
    public static class Color4Extensions
    {
        public static Color4 sRGBToLinear(this Color4 color)
        {
            return Sybelio.OpenGL.ColorSpaceConverter.sRGBToLinear(color);
        }

        public static Color4 LinerTosRGB(this Color4 color)
        {
            return Sybelio.OpenGL.ColorSpaceConverter.LinearTosRGB(color);
        }

        public static Vector3 ToVector3(this Color4 color)
        {
            return new Vector3(color.R, color.G, color.B);
        }

        public static Color4 ToOpenTKColor(this System.Windows.Media.Color color)
        {
            // Each byte channel is divided by 255, so 0 maps to 0, 255 maps to 1 and 128 maps to
            // about 0.502.
            return new Color4(
                color.R / 255f,
                color.G / 255f,
                color.B / 255f,
                color.A / 255f);
        }
    }
}
