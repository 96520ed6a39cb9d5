using System;
using Color = System.Drawing.Color;

namespace Sybelio.Graphics
{
    public static class ColorSpaceConverter
    {
        /// <summary>
        /// Maps 0..1 onto 0..255 by multiplying by 256 and taking the floor, e.g. 0.5 gives 128.
        /// Exactly 1.0 is special-cased, because 256 would overflow the byte.
        /// </summary>
        public static byte ToByteColorValue(float v)
        {
            if (v == 1.0f) // it's so common (given that this value is used to initialize an alpha channel) it's simpler to return directly so the floor calculation doesn't distort
            {
                return 255;
            }
            // There is no clamping: values above 1 or below 0 wrap in the unchecked byte cast.
            return (byte)(Math.Floor(v * 256));
        }

        public static byte ToByteColorValue(double v)
        {
            if (v == 1.0) // it's so common (given that this value is used to initialize an alpha channel) it's simpler to return directly so the floor calculation doesn't distort
            {
                return 255;
            }
            return (byte)(Math.Floor(v * 256));
        }

        /// <summary>
        /// Dividing by 256 leaves 255 special-cased to 1.0. For example 128 gives 0.5, and 254
        /// gives about 0.992.
        /// </summary>
        public static float ToFloatColorValue(int v)
        {
            if (v == 255)
            {
                return 1.0f; // it's so common (given that this value is used to initialize an alpha channel) it's simpler to return directly so the divides calculation doesn't distort the value
            }
            return v / 256.0f;
        }

        public static float ToFloatColorValue(byte v)
        {
            if (v == 255)
            {
                return 1.0f; // it's so common (given that this value is used to initialize an alpha channel) it's simpler to return directly so the divides calculation doesn't distort the value 
            }
            return v / 256.0f;
        }

        /// <summary>
        /// Converts a 32 bit color channel in SRGB color space to Linear color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static int sRGBToLinear(int c)
        {
            // The result goes back through float and byte, so a round trip can move a value by one
            // step.
            var colorNormal = ToFloatColorValue(c);
            var colorLinear = sRGBToLinear(colorNormal);
            return (ToByteColorValue(colorLinear));
        }

        /// <summary>
        /// Converts a 32 bit color channel in Linear color space to SRGB color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static int LinearTosRGB(int c)
        {
            var colorLinear = ToFloatColorValue(c);
            var colorNormal = LinearTosRGB(colorLinear);
            return ToByteColorValue(colorNormal);
        }

        /// <summary>
        /// Converts a normalized 32 bit color channel in SRGB color space to Linear color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static double sRGBToLinear(double c)
        {
            // Piecewise sRGB decode: a linear part below 0.04045 and a 2.4 power curve above it.
            // For example 0.5 gives about 0.214.
            if (c <= 0.04045)  // -- Assuming that c is nomalized to a value between 0.0 and 1.0
            {
                return (c / 12.92);
            }
            else
            {
                return (Math.Pow((c + 0.055) / 1.055, 2.4));
            }
        }

        /// <summary>
        /// Converts a normalized 32 bit color channel in SRGB color space to Linear color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static float sRGBToLinear(float c)
        {
            if (c <= 0.04045)  // -- Assuming that c is nomalized to a value between 0.0 and 1.0
            {
                return (float)(c / 12.92);
            }
            else
            {
                return (float)(Math.Pow((c + 0.055) / 1.055, 2.4));
            }
        }

        /// <summary>
        /// Converts a normalized 32 bit color channel in Linear color space to SRGB color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static double LinearTosRGB(double c)
        {
            // Inverse of the decode: the threshold 0.0031308 is 0.04045 / 12.92.
            if(c <= 0.0031308)
            {
                return c * 12.92;
            }
            else
            {
                return (1.055 * Math.Pow(c, 1.0 / 2.4)) - 0.055;
            }
        }

        /// <summary>
        /// Converts a normalized 32 bit color channel in Linear color space to SRGB color space.
        /// </summary>
        /// <param name="c">The color channel to convert.</param>
        /// <returns></returns>
        public static float LinearTosRGB(float c)
        {
            if (c <= 0.0031308)
            {
                return (float)(c * 12.92);
            }
            else
            {
                return (float)((1.055 * Math.Pow(c, 1.0 / 2.4)) - 0.055);
            }
        }

        /// <summary>
        /// Converts a four channel color from 0 - 255 SRGB color space to 0 - 255 Linear color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static OpenTK.Graphics.Color4 sRGBToLinear(OpenTK.Graphics.Color4 color)
        {
            // The curve is applied to the colour channels only; alpha is kept as it is.
            return new OpenTK.Graphics.Color4(
                sRGBToLinear(color.R),
                sRGBToLinear(color.G),
                sRGBToLinear(color.B),
                color.A);
        }

        /// <summary>
        /// Converts a four channel color from 0 - 255 Linear color space to 0 - 255 SRGB color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static OpenTK.Graphics.Color4 LinearTosRGB(OpenTK.Graphics.Color4 color)
        {
            return new OpenTK.Graphics.Color4(
                LinearTosRGB(color.R),
                LinearTosRGB(color.G),
                LinearTosRGB(color.B),
                color.A);
        }

        /// <summary>
        /// Converts a four channel color from 0 - 255 SRGB color space to 0 - 255 Linear color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static Color sRGBToLinear(Color color)
        {
            // Alpha is kept as it is, as in the Color4 conversion.
            return Color.FromArgb(
                color.A,
                sRGBToLinear(color.R),
                sRGBToLinear(color.G),
                sRGBToLinear(color.B));
        }

        /// <summary>
        /// Converts a four channel color from 0 - 255 Linear color space to 0 - 255 SRGB color space.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns></returns>
        public static Color LinearTosRGB(Color color)
        {
            return Color.FromArgb(
                color.A,
                LinearTosRGB(color.R),
                LinearTosRGB(color.G),
                LinearTosRGB(color.B));
        }
    }
}
