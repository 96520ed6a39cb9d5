/*
 * Converts colour channels between bytes and fractions by scaling by 256, with 1.0 and 255 mapped
 * straight to each other so full intensity round-trips; for example 128 becomes 0.5 and 0.5
 * becomes 128 again.
 */
using Sybelio.FileFormats.Substance;
using System;

namespace Sybelio.FileFormats.Substance
{
    static class ColorSpaceConverter
    {
        public static byte ToByteColorValue(float v)
        {
            return v == 1.0f ? (byte)255 : (byte)Math.Floor(v * 256);
        }

        public static byte ToByteColorValue(double v)
        {
            return v == 1.0 ? (byte)255 : (byte)Math.Floor(v * 256);
        }

        public static float ToFloatColorValue(int v)
        {
            return v == 255 ? 1.0f : v / 256.0f;
        }

        public static float ToFloatColorValue(byte v)
        {
            return v == 255 ? 1f : v / 256.0f;
        }
    }
}
