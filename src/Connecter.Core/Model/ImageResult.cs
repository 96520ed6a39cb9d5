using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    /// <summary>
    /// An image got for a file or preview; <see cref="Missing"/> when there is no image to show.
    /// </summary>
    public sealed class ImageResult
    {
        public static readonly ImageResult Missing = new ImageResult(null) { IsImageMissing = true };

        public BitmapSource Image { get; private set; }

        /// <summary>
        /// True when no image exists for the source (as opposed to an image that failed to load).
        /// </summary>
        public bool IsImageMissing { get; private set; }

        public bool IsSuccessful => Image != null;

        public ImageResult(BitmapSource image)
        {
            Image = image;
        }
    }
}
