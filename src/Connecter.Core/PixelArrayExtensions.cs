using System.Windows.Media;

namespace Connecter
{
    /// <summary>
    /// Fills pixel buffers with one value. The formats with alpha keep it as the last channel of
    /// each pixel (BGRA, RGBA), so FillPixelArray writes the colour to the other channels and the
    /// alpha value to that one.
    /// </summary>
    public static class PixelArrayExtensions
    {
        public static void Fill<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }

        public static void FillPixelArray(this byte[] array, PixelFormat pixelFormat, int pixelsCount, byte colorValue, byte alphaValue)
        {
            FillPixels(array, pixelFormat, pixelsCount, colorValue, alphaValue);
        }

        public static void FillPixelArray(this ushort[] array, PixelFormat pixelFormat, int pixelsCount, ushort colorValue, ushort alphaValue)
        {
            FillPixels(array, pixelFormat, pixelsCount, colorValue, alphaValue);
        }

        public static void FillPixelArray(this float[] array, PixelFormat pixelFormat, int pixelsCount, float colorValue, float alphaValue)
        {
            FillPixels(array, pixelFormat, pixelsCount, colorValue, alphaValue);
        }

        private static void FillPixels<T>(T[] array, PixelFormat pixelFormat, int pixelsCount, T colorValue, T alphaValue)
        {
            var channelsCount = pixelFormat.ChannelsCount();
            for (int pixel = 0; pixel < pixelsCount; pixel++)
            {
                var offset = pixel * channelsCount;
                for (int channel = 0; channel < channelsCount - 1; channel++)
                    array[offset + channel] = colorValue;
                array[offset + channelsCount - 1] = alphaValue;
            }
        }
    }
}
