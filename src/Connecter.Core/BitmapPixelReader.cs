/*
 * Copies all pixels of a WPF BitmapSource into a new byte array and wraps it with its stride, size
 * and format; the byte-array method returns just the buffer.
 */
using System.Windows.Media.Imaging;

namespace Connecter
{
    public static class BitmapPixelReader
    {
        public static BitmapPixelData ReadPixels(BitmapSource bitmap)
        {
            var stride = bitmap.GetStride();
            var pixelBufferSize = stride * bitmap.PixelHeight;

            byte[] pixelData = new byte[pixelBufferSize];
            bitmap.CopyPixels(pixelData, stride, 0);

            return new BitmapPixelData(pixelData, stride, bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Format);
        }

        public static byte[] ReadPixelsToByteArray(BitmapSource bitmap)
        {
            return ReadPixels(bitmap).Pixels;
        }
    }
}
