using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Connecter.ImageProcessing
{
    public static class ImageResizer
    {
        /// <summary>
        /// Both sides use the same size, so a non-square image is stretched, not fitted. For
        /// example, 200x100 at 100 scales X by 0.5 and Y by 1.0.
        /// </summary>
        public static BitmapSource Resize(BitmapSource bitmap, int previewThumbBigSide)
        {
            return Resize(bitmap, previewThumbBigSide, previewThumbBigSide);
        }

        /// <summary>
        /// Resize the image to the specified width and height.
        /// </summary>
        /// <param name="image">The image to resize.</param>
        /// <param name="width">The width to resize to.</param>
        /// <param name="height">Tne height to resize to.</param>
        /// <returns>The resized image.</returns>
        public static BitmapSource Resize(BitmapSource image, int width, int height)
        {
            // Separate X and Y factors: 400x200 to 100x100 gives 0.25 and 0.5. A zero-pixel source
            // dimension divides to infinity, not an exception.
            var scaleTransform = new ScaleTransform(((double)width) / image.PixelWidth, ((double)height) / image.PixelHeight);
            var resizedImage = new WriteableBitmap(new TransformedBitmap(image, scaleTransform));
            // A frozen bitmap can be used from threads other than the one that created it.
            if (resizedImage.IsFrozen == false)
                resizedImage.Freeze();

            return resizedImage;
        }
    }
}
