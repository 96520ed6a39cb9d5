// Stand-in for Magick.NET.SystemWindowsMedia's IMagickImage<byte>.ToBitmapSource (not served by
// NuGet here): the image's pixels read as 8-bit BGRA into a WPF bitmap.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageMagick
{
    public static class IMagickImageExtensions
    {
        public static BitmapSource ToBitmapSource(this IMagickImage<byte> image)
        {
            int width = (int)image.Width;
            int height = (int)image.Height;
            byte[] pixels;
            using (var collection = image.GetPixels())
            {
                pixels = collection.ToByteArray(PixelMapping.BGRA);
            }

            return BitmapSource.Create(width, height, 96d, 96d, PixelFormats.Bgra32, null, pixels, width * 4);
        }
    }
}
