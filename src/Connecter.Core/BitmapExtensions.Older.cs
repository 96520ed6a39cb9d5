/*
 * Extension methods for WPF bitmaps that encode an image to bytes, estimate its raw pixel size and
 * make a resized, frozen copy. The Resize overload that takes one side length works out width and
 * height from the aspect ratio. It then passes them to the width/height overload, which scales
 * through a TransformedBitmap and copies the scaled pixels into a new BitmapSource.
 */
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Connecter.Model;
using sybelio;

namespace Connecter
{
    public static class BitmapExtensions
    {
        public static byte[] ConvertToBytes(this BitmapSource source)
        {
            var frame = BitmapFrame.Create(source);
            byte[] result = null;

            using (var memoryStream = new MemoryStream())
            {
                BitmapEncoder encoder = null;

                // When the format reports no alpha, JPEG at quality 100 is used; otherwise PNG,
                // which can store transparency.
                if (!source.Format.HasAlpha())
                {
                    encoder = new JpegBitmapEncoder() { QualityLevel = 100 };
                }
                else
                {
                    encoder = new PngBitmapEncoder();
                }

                encoder.Frames.Add(frame);
                encoder.Save(memoryStream);

                result = memoryStream.ToArray();
            }

            return result;
        }

        public static long GetSizeInBytes(this BitmapSource source)
        {
            // Example: a 100x50 Bgra32 image (32 bits per pixel) gives 100 * 50 * 4 = 20000 bytes.
            return (source.PixelHeight * source.PixelWidth * (source.Format.BitsPerPixel / 8));
        }

        public static BitmapSource Resize(this BitmapSource bitmap, int bigSideLenght)
        {
            double width, height;
            // The ratio uses Width and Height, not pixel sizes; for example 800x400 gives 2, so a
            // big side of 200 yields 200x100.
            double aspectRatio = bitmap.Width / bitmap.Height;

            if (aspectRatio.IsOne())
            {
                width = height = bigSideLenght;
            }
            else if (aspectRatio.GreaterThan(1))
            {
                width = bigSideLenght;
                height = bigSideLenght / aspectRatio;
            }
            else
            {
                // Portrait case: 400x800 gives a ratio of 0.5, so a big side of 200 yields
                // 100x200.
                width = bigSideLenght * aspectRatio;
                height = bigSideLenght;
            }

            return Resize(bitmap, width, height);
        }
        public static BitmapSource Resize(this BitmapSource bitmap, double width, double height)
        {
            // The scale factors are relative to pixel sizes; for example a target width of 200 on
            // an 800-pixel bitmap gives 0.25.
            var transform = new ScaleTransform(width / bitmap.PixelWidth, height / bitmap.PixelHeight);
            var thumb = new TransformedBitmap(bitmap, transform);
            // Bits per pixel are rounded up to whole bytes, so 32 bpp at a width of 200 gives a
            // stride of 800.
            int stride = thumb.PixelWidth * ((thumb.Format.BitsPerPixel + 7) / 8);
            int size = stride * thumb.PixelHeight;
            byte[] data = new byte[size];
            thumb.CopyPixels(data, stride, 0);

            var result =
                BitmapSource.Create(
                    thumb.PixelWidth, thumb.PixelHeight, thumb.DpiX, thumb.DpiY,
                    thumb.Format, thumb.Palette, data, stride);
            // Freezing makes the copy immutable, so WPF allows it to be used from threads other
            // than the creating one.
            result.Freeze();

            return result;
        }
    }
}
