using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides an interface for reading data and assets from Revit files.
    /// </summary>
    public interface IRevitFileReader
    {
        /// <summary>
        /// Gets the extensions which are supported by this reader (i.e. *.rvt, 
        /// *.rfa)
        /// </summary>
        IEnumerable<string> SupportedExtensions { get; }

        /// <summary>
        /// Read the Revit version number from the specified file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><see cref="ReadRevitVersionResult"/> result containing the version number </returns>
        ReadRevitVersionResult ReadVersion(string filePath);

        /// <summary>
        /// Read the Revit version number from the specified Revit file supplied as a Stream.
        /// </summary>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <returns><see cref="ReadRevitVersionResult"/> result containing the version number </returns>
        ReadRevitVersionResult ReadVersion(Stream stream);

        /// <summary>
        /// Read the thumbnail image of the specified Revit file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <param name="thumbnail">When this method returns, contains the image, if available, as a 
        /// <see cref="Bitmap" /> in the result or <c>null</c> if the method returns <c>false</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if an image is successfully found, <c>false</c> if no image is found.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail);

        /// <summary>
        /// Read the thumbnail image of the specified Revit file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <param name="thumbnail">When this method returns, contains the image, if available, as a 
        /// <see cref="T:BitmapSource" /> in the result or <c>null</c> if the method returns <c>false</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if an image is successfully found, <c>false</c> if no image is found.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail);

        /// <summary>
        /// Read the thumbnail image of the specified Revit file (supplied as a stream).
        /// </summary>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <param name="thumbnail">When this method returns, contains the image, if available, as a 
        /// <see cref="Bitmap" /> in the result or <c>null</c> if the method returns <c>false</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if an image is successfully found, <c>false</c> if no image is found.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail);

        /// <summary>
        /// Read the thumbnail image of the specified Revit file (supplied as a stream).
        /// </summary>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <param name="thumbnail">When this method returns, contains the image, if available, as a 
        /// <see cref="T:BitmapSource" /> in the result or <c>null</c> if the method returns <c>false</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if an image is successfully found, <c>false</c> if no image is found.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail);
    }
}
