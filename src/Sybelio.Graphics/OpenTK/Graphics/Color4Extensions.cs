/*
 * Extension methods for OpenTK's Color4. The colour-space calls pass the colour to
 * ColorSpaceConverter, ToVector3 keeps R, G and B and drops alpha, and ToOpenTKColor converts a
 * WPF colour.
 */
using Sybelio.Graphics;
using OpenTK.Graphics;

namespace OpenTK.Graphics
{
    public static class Color4Extensions
    {
        public static Color4 sRGBToLinear(this Color4 color)
        {
            return ColorSpaceConverter.sRGBToLinear(color);
        }

        public static Color4 LinerTosRGB(this Color4 color)
        {
            return ColorSpaceConverter.LinearTosRGB(color);
        }

        public static Vector3 ToVector3(this Color4 color)
        {
            return new Vector3(color.R, color.G, color.B);
        }

        public static Color4 ToOpenTKColor(this System.Windows.Media.Color color)
        {
            // Dividing by 255 maps each byte channel onto 0..1, so 255 becomes exactly 1.0 and 0
            // stays 0.
            return new Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
    }
}
