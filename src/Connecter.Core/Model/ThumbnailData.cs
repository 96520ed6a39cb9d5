/*
 * Carries the outcome of reading a thumbnail: the bitmap if any, the original image size and a
 * status. The three shared instances describe failures with no bitmap and an empty size, while
 * ForImage derives the status from the bitmap.
 */
using System.Windows.Media.Imaging;
using System.Windows;
using Connecter.IO;

namespace Connecter.Model
{
    public class ThumbnailData
    {

        private ThumbnailData()
        {
            OriginalImageSize = Size.Empty;
            Status = GetThumbnailStatus.None;
        }

        public ThumbnailData(BitmapSource bmp, Size originalSize, GetThumbnailStatus status)
        {
            this.Bitmap = bmp;
            this.OriginalImageSize = originalSize;
            this.Status = status;
        }

        public static readonly ThumbnailData NotReadable = new ThumbnailData(null, Size.Empty, GetThumbnailStatus.NotReadableFromFile);

        public static readonly ThumbnailData ImageNotAvailable = new ThumbnailData(null, Size.Empty, GetThumbnailStatus.ImageNotAvailable);

        public static readonly ThumbnailData FileContentNotAvailableOnDisk = new ThumbnailData(null, Size.Empty, GetThumbnailStatus.FileContentNotAvailableOnDisk);

        public static ThumbnailData ForImage(BitmapSource bmp, Size originalSize)
        {
            // A null bitmap yields ImageNotAvailable but keeps the given originalSize, unlike the
            // shared ImageNotAvailable instance, whose size is Size.Empty.
            var status = bmp != null ? GetThumbnailStatus.Successful : GetThumbnailStatus.ImageNotAvailable;
            return new ThumbnailData(bmp, originalSize, status);
        }

        public BitmapSource Bitmap { get; private set; }
        public Size OriginalImageSize { get; private set; }
        public GetThumbnailStatus Status { get; private set; }
        /// <summary>
        /// Looks only at Bitmap, not Status, so a constructor call with a bitmap and a failure
        /// status still counts as having an image.
        /// </summary>
        public bool HasImage { get { return this.Bitmap != null; } }
    }
}
