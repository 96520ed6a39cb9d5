using System.Drawing;

namespace System.Drawing
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Converts a four channel color from 0 - 255 SRGB color space to 0 - 255 Linear color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static Color sRGBToLinear(this Color color)
        {
            return Sybelio.Graphics.ColorSpaceConverter.sRGBToLinear(color);
        }

        /// <summary>
        /// Converts a four channel color from 0 - 255 Linear color space to 0 - 255 SRGB color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static Color LinerTosRGB(this Color color)
        {
            return Sybelio.Graphics.ColorSpaceConverter.LinearTosRGB(color);
        }
    }
}
