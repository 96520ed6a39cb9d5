/*
 * Immutable outcome of an image load: a status, the requested path and, on success, the bitmap and
 * the size of the source image.
 */
using System.Windows;
using Connecter.IO;
using System.Windows.Media.Imaging;

namespace Connecter.Components.DuplicateAssetsFinder
{
    public class LoadingBitmapSourceResult
    {
        /// <summary>
        /// The only way to get Success; the size is stored as given and not checked against the
        /// bitmap.
        /// </summary>
        public static LoadingBitmapSourceResult Successful(FilePath filePath, BitmapSource bitmap, Size originalImageSize)
        {
            return new LoadingBitmapSourceResult(LoadingBitmapSourceStatus.Success, filePath, bitmap, originalImageSize);
        }

        /// <summary>
        /// Failures carry a null Bitmap and Size.Empty, so callers need IsSuccessful before reading
        /// either.
        /// </summary>
        public static LoadingBitmapSourceResult Failed(LoadingBitmapSourceStatus status, FilePath filePath)
        {
            return new LoadingBitmapSourceResult(status, filePath, null, Size.Empty);
        }

        public LoadingBitmapSourceStatus Status { get; private set; }
        public FilePath FilePath { get; private set; }
        public BitmapSource Bitmap { get; private set; }
        /// <summary>
        /// True only for Success; every other status comes from Failed.
        /// </summary>
        public bool IsSuccessful
        {
            get { return Status == LoadingBitmapSourceStatus.Success; }
        }

        public Size OriginalImageSize { get; private set; }

        private LoadingBitmapSourceResult(LoadingBitmapSourceStatus status, FilePath filePath, BitmapSource bitmap, Size originalImageSize)
        {
            Status = status;
            FilePath = filePath;
            Bitmap = bitmap;
            OriginalImageSize = originalImageSize;
        }
    }
}
