/*
 * Extension methods that give System.Drawing.Color the same sRGB and linear conversions as Color4,
 * both delegated to ColorSpaceConverter.
 */
using System.Drawing;

namespace System.Drawing
{
    public static class ColorExtensions
    {
        public static Color sRGBToLinear(this Color color)
        {
            return Sybelio.OpenGL.ColorSpaceConverter.sRGBToLinear(color);
        }

        public static Color LinerTosRGB(this Color color)
        {
            return Sybelio.OpenGL.ColorSpaceConverter.LinearTosRGB(color);
        }

    }
}
