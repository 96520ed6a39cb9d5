/*
 * Builds a GDI+ Bitmap from a raw pixel buffer by locking it for writing, copying the bytes in and
 * unlocking it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Connecter
{
    public static class BitmapFactory
    {
        public static Bitmap FromPixelData(byte[] pixelData, int width, int height, PixelFormat pixelFormat)
        {
            var bitmap = new Bitmap(width, height, pixelFormat);
            var rect = new Rectangle(0, 0, width, height);

            var bitmapData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);

            try
            {
                // Copies Stride*Height bytes, so pixelData must hold that many, laid out in the
                // bitmap's row stride.
                Marshal.Copy(pixelData, 0, bitmapData.Scan0, bitmapData.Stride * bitmap.Height);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            return bitmap;
        }
    }
}
