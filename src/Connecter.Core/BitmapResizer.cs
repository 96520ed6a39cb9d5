/*
 * Rescales a WPF BitmapSource so that either its longer side reaches a given length or it has an
 * exact size, and returns a frozen bitmap built from a copy of the scaled pixels.
 */
using sybelio;
using sybelio.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Connecter
{
    public static class BitmapResizer
    {
        public static BitmapSource Resize(BitmapSource bitmap, int bigSideLenght)
        {
            double width, height;

            // Aspect comes from Width and Height in device-independent units; e.g. 800 by 400 with
            // bigSideLenght 200 gives aspect 2, so the target is 200 by 100.
            var aspect = bitmap.Width / bitmap.Height;
            if (DoubleUtil.IsOne(aspect))
            {
                width = height = bigSideLenght;
            }
            else if (DoubleUtil.GreaterThan(aspect, 1.0))
            {
                width = bigSideLenght;
                height = bigSideLenght / aspect;
            }
            else
            {
                width = bigSideLenght * aspect;
                height = bigSideLenght;
            }

            return BitmapResizer.Resize(bitmap, width, height);
        }

        public static BitmapSource Resize(BitmapSource bitmap, double width, double height)
        {
            var bmpTransform = new TransformedBitmap(bitmap, new ScaleTransform(width / bitmap.PixelWidth, height / bitmap.PixelHeight, 0, 0));

            // Uses whole bytes per pixel, rounded up: 32 bits gives (32+7)/8 = 4, so a 50-pixel
            // row takes 200 bytes.
            var stride = bmpTransform.PixelWidth * ((bmpTransform.Format.BitsPerPixel + 7) / 8);

            var pixelBufferSize = stride * bmpTransform.PixelHeight;

            byte[] pixelData = new byte[pixelBufferSize];
            bmpTransform.CopyPixels(pixelData, stride, 0);

            var resized = BitmapSource.Create(bmpTransform.PixelWidth, bmpTransform.PixelHeight,
                                              bmpTransform.DpiX, bmpTransform.DpiY, bmpTransform.Format,
                                              bmpTransform.Palette, pixelData, stride);

            // Freezing lets the result be used from threads other than the one that created it.
            resized.Freeze();

            return resized;
        }
    }
}
