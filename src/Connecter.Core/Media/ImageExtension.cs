/*
 * Scales an image into a new bitmap of the requested size using high-quality smoothing and bicubic
 * interpolation.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Connecter.Media
{
    public static class ImageExtension
    {
        public static Image Resize(this Image originalImage, int newWidth, int newHeight)
        {
            // The size is used as given, so the aspect ratio is not kept; the original stays
            // untouched and the caller owns the new image.
            var newImage = new Bitmap(newWidth, newHeight);
            using (var g = Graphics.FromImage(newImage))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(originalImage, 0, 0, newWidth, newHeight);
            }

            return newImage;
        }
    }
}
