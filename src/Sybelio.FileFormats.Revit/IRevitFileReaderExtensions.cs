using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides additional functionality for the IRevitFileReader interface
    /// </summary>
    public static class IRevitFileReaderExtensions
    {
        /// <summary>
        /// Read the thumbnail image of the specified Revit file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <returns>A <see cref="Task{ReadThumbnailResult{Bitmap}}"/> containing the image (if available) as a <see cref="Bitmap"/> in the result.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        public static Task<ReadThumbnailResult<Bitmap>> ReadThumbnailAsBitmapAsync(this IRevitFileReader reader, string filePath, ThumbnailSize size)
        {
            // Task.Run moves the whole read, including opening the compound file and decoding the
            // image, onto a thread-pool thread. Any exception thrown by the reader surfaces when
            // the task is awaited, not when this method is called.
            return Task.Run(() =>
            {
                Bitmap result = null;
                // The size argument is passed through, but the reader implementations shown here
                // never use it, so the image comes back at the size stored in the file.
                if (reader.ReadThumbnail(filePath, size, out result))
                {
                    return ReadThumbnailResult.WithBitmap(result);
                }

                // A file with no PNG preview gives the shared WithoutThumbnail result rather than
                // a null, so callers can always dereference the task's result.
                return ReadThumbnailResult<Bitmap>.WithoutThumbnail;
            });
        }

        /// <summary>
        /// Read the thumbnail image of the specified Revit file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <returns>A <see cref="Task{ReadThumbnailResult{BitmapSource}}"/> containing the image (if available) as a <see cref="BitmapSource"/> in the result.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        public static Task<ReadThumbnailResult<BitmapSource>> ReadThumbnailAsBitmapSourceAsync(this IRevitFileReader reader, string filePath, ThumbnailSize size)
        {
            // The BitmapSource returned by RevitFileReader is frozen before it leaves the worker
            // thread, which is what lets a UI thread use it after this task completes.
            return Task.Run(() =>
            {
                BitmapSource result = null;
                if (reader.ReadThumbnail(filePath, size, out result))
                {
                    return ReadThumbnailResult.WithBitmap(result);
                }

                return ReadThumbnailResult<BitmapSource>.WithoutThumbnail;
            });
        }

        /// <summary>
        /// Read the Revit version number from the specified file
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>A <see cref="Task{ReadRevitVersionResult}"/> containing the version number</returns>
        public static Task<ReadRevitVersionResult> ReadVersionAsync(this IRevitFileReader reader, string filePath)
        {
            // This only wraps the synchronous read. A missing build string gives a result without
            // a version, while a missing file or a stream that is not a compound file faults the
            // task.
            return Task.Run(() =>
            {
                return reader.ReadVersion(filePath);
            });
        }

        /// <summary>
        /// Read the thumbnail image of the specified Revit file (supplied in the form of a <see cref="Stream"/>).
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <returns>A <see cref="Task{ReadThumbnailResult{Bitmap}}"/> containing the image (if available) as a <see cref="Bitmap"/> in the result.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        public static Task<ReadThumbnailResult<Bitmap>> ReadThumbnailAsBitmapAsync(this IRevitFileReader reader, Stream stream, ThumbnailSize size)
        {
            // The caller's stream is read on a pool thread. It must not be read, moved or disposed
            // by anyone else until the task finishes.
            return Task.Run(() =>
            {
                Bitmap result = null;
                if (reader.ReadThumbnail(stream, size, out result))
                {
                    return ReadThumbnailResult.WithBitmap(result);
                }

                return ReadThumbnailResult<Bitmap>.WithoutThumbnail;
            });
        }

        /// <summary>
        /// Read the thumbnail image of the specified Revit file (supplied in the form of a <see cref="Stream"/> source).
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="stream">The Stream source containing the Revit file.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <returns>A <see cref="Task{ReadThumbnailResult{BitmapSource}}"/> containing the image (if available) as a <see cref="BitmapSource"/> in the result.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        public static Task<ReadThumbnailResult<BitmapSource>> ReadThumbnailAsBitmapSourceAsync(this IRevitFileReader reader, Stream stream, ThumbnailSize size)
        {
            // Same as the path overload, but the caller keeps ownership of the stream and must
            // keep it open until the task completes.
            return Task.Run(() =>
            {
                BitmapSource result = null;
                if (reader.ReadThumbnail(stream, size, out result))
                {
                    return ReadThumbnailResult.WithBitmap(result);
                }

                return ReadThumbnailResult<BitmapSource>.WithoutThumbnail;
            });
        }

        /// <summary>
        /// Read the Revit version number from the specified Revit file supplied as a Stream.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <returns>A <see cref="Task{ReadRevitVersionResult}"/> containing the version number</returns>
        public static Task<ReadRevitVersionResult> ReadVersionAsync(this IRevitFileReader reader, Stream stream)
        {
            // The source stream is read on a background thread. The caller keeps ownership and
            // disposes it after the task completes.
            return Task.Run(() =>
            {
                return reader.ReadVersion(stream);
            });
        }
    }
}
