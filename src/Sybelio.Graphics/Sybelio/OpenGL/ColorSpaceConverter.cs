/*
 * Converts colour channels between 0–1 floats and 0–255 bytes, and between sRGB-encoded and linear
 * values, for single channels, OpenTK Color4 and System.Drawing.Color. Integer and byte channels
 * go through the float path: scale to 0–1, apply the curve, then scale back.
 */
using System;
using System.Drawing;
using OpenTK.Graphics;

namespace Sybelio.OpenGL
{
    public static class ColorSpaceConverter
    {
        /// <summary>
        /// Scales by 256 and floors, so 0.5 gives 128. Exactly 1 is special-cased because 256 would
        /// not fit in a byte.
        /// </summary>
        public static byte ToByteColorValue(float v)
        {
            return v == 1 ? (byte)255 : (byte)Math.Floor(v * 256);
        }

        public static byte ToByteColorValue(double v)
        {
            return v == 1 ? (byte)255 : (byte)Math.Floor(v * 256);
        }

        /// <summary>
        /// Inverse of ToByteColorValue: 128 gives 0.5, and 255 maps to exactly 1 rather than
        /// 255/256.
        /// </summary>
        public static float ToFloatColorValue(int v)
        {
            return v == 255 ? 1 : v / 256f;
        }

        public static float ToFloatColorValue(byte v)
        {
            return v == 255 ? 1 : v / 256f;
        }

        /// <summary>
        /// Round trip through floats: 128 becomes 0.5, then about 0.214, then 54.
        /// </summary>
        public static int sRGBToLinear(int c)
        {
            return ToByteColorValue(sRGBToLinear(ToFloatColorValue(c)));
        }

        public static int LinearTosRGB(int c)
        {
            return ToByteColorValue(LinearTosRGB(ToFloatColorValue(c)));
        }

        /// <summary>
        /// Piecewise sRGB decoding: a linear segment up to 0.04045 and a 2.4 power curve above it.
        /// </summary>
        public static double sRGBToLinear(double c)
        {
            return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        public static float sRGBToLinear(float c)
        {
            return (float)sRGBToLinear((double)c);
        }

        /// <summary>
        /// Inverse of the decoding curve: linear below 0.0031308 and a 1/2.4 power above it.
        /// </summary>
        public static double LinearTosRGB(double c)
        {
            return c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
        }

        public static float LinearTosRGB(float c)
        {
            return (float)LinearTosRGB((double)c);
        }

        public static Color4 sRGBToLinear(Color4 color)
        {
            // The curve is applied to the colour channels only; alpha is kept as it is.
            return new Color4(sRGBToLinear(color.R), sRGBToLinear(color.G), sRGBToLinear(color.B), color.A);
        }

        public static Color4 LinearTosRGB(Color4 color)
        {
            return new Color4(LinearTosRGB(color.R), LinearTosRGB(color.G), LinearTosRGB(color.B), color.A);
        }

        public static System.Drawing.Color sRGBToLinear(System.Drawing.Color color)
        {
            // Alpha passes through unchanged, and each colour channel goes through the int
            // overload.
            return System.Drawing.Color.FromArgb(color.A, sRGBToLinear(color.R), sRGBToLinear(color.G), sRGBToLinear(color.B));
        }

        public static System.Drawing.Color LinearTosRGB(System.Drawing.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, LinearTosRGB(color.R), LinearTosRGB(color.G), LinearTosRGB(color.B));
        }
    }
}
