/*
 * Computes the row stride and total pixel bytes of a WPF BitmapSource from its width, height and
 * bits per pixel.
 */
using System.Windows.Media.Imaging;

namespace Connecter
{
    public static class BitmapUtils
    {
        public static int GetStride(BitmapSource bitmap)
        {
            return bitmap.PixelWidth * ((bitmap.Format.BitsPerPixel + 7) / 8);
        }

        public static long GetSizeInBytes(BitmapSource bitmap)
        {
            return bitmap.PixelHeight * bitmap.PixelWidth * (bitmap.Format.BitsPerPixel / 8);
        }
    }
}
