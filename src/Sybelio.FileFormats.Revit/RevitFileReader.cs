using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// This class is for applications subscribing to the <see cref="RevitFileReader"/>'s
    /// features via the Managed Extensibility Framework.
    /// </summary>
    [Export(typeof(IThumbnailReader))]
    public class RevitFileReader : IThumbnailReader, IRevitFileReader
    {
        #region IThumbnailReader Implementation
        /// <summary>
        /// Gets a boolean indicating whether the reader is able to read directly from a 
        /// <see cref="T:Stream" />
        /// source.
        /// </summary>
        public bool CanReadFromStream
        {
            // True means the host may hand over a Stream instead of a path. Both routes reach the
            // same PNG extraction.
            get { return true; }
        }

        /// <summary>
        /// Gets the extensions which are supported by this reader (i.e. *.rvt, 
        /// *.rfa)
        /// </summary>
        public IEnumerable<string> SupportedExtensions
        {
            // A new array is built on each call, so a caller that changes the returned sequence
            // cannot change the set another caller sees.
            get { return new[] { ".rfa", ".rvt" }; }
        }

        /// <summary>
        /// Explicit implementation. It is reachable only through IThumbnailReader and needs no
        /// state from the host.
        /// </summary>
        void IThumbnailReader.Initialize(IApplicationContext context)
        {
            // Nothing to do
        }
        #endregion

        #region IRevitFileReader Implementation
        /// <summary>
        /// Read the Revit version number from the specified file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns><see cref="ReadRevitVersionResult"/> result containing the version number </returns>
        public ReadRevitVersionResult ReadVersion(string filePath)
        {
            return RevitVersionReader.ReadVersion(filePath);
        }

        /// <summary>
        /// Read the Revit version number from the specified Revit file supplied as a Stream.
        /// </summary>
        /// <param name="stream">The Stream containing the Revit file.</param>
        /// <returns><see cref="ReadRevitVersionResult"/> result containing the version number </returns>
        public ReadRevitVersionResult ReadVersion(Stream stream)
        {
            return RevitVersionReader.ReadVersion(stream);
            
        }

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
        public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
        {
            // The out value stays null unless a PNG signature is found, so false always comes with
            // a null thumbnail.
            thumbnail = null;
            Stream thumbStream = null;
            if (RevitThumbnailReader.TryReadToStream(filePath, out thumbStream))
            {
                using (thumbStream)
                {
                    // The PNG bytes sit in a MemoryStream that is disposed straight after this
                    // line. The returned Bitmap is a copy, so it does not depend on that stream.
                    using (var image = new Bitmap(thumbStream))
                        thumbnail = new Bitmap(image);
                }
            }

            // A corrupt PNG after a valid signature makes the Bitmap constructor throw instead of
            // returning false.
            return thumbnail != null;
        }

        /// <summary>
        /// Read the thumbnail image of the specified Revit file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="size">The thumbnail size you require.</param>
        /// <param name="result">When this method returns, contains the image, if available, as a 
        /// <see cref="BitmapSource" /> in the result or <c>null</c> if the method returns <c>false</c>. This parameter is passed uninitialized.</param>
        /// <returns><c>true</c> if an image is successfully found, <c>false</c> if no image is found.</returns>
        /// <remarks>
        /// Some Revit files will not contain a thumbnail.
        /// </remarks>
        public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource result)
        {
            result = null;
            Stream thumbStream = null;
            if (RevitThumbnailReader.TryReadToStream(filePath, out thumbStream))
            {
                using (thumbStream)
                {
                    // OnLoad caching inside CreateBitmapSource decodes everything now, so
                    // disposing thumbStream on leaving the using block does not affect the
                    // returned image.
                    result = CreateBitmapSource(thumbStream);
                }
            }

            return result != null;
        }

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
        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
        {
            thumbnail = null;
            Stream thumbStream = null;
            // The caller's stream is opened as a compound file here, and its position is not
            // restored afterwards.
            if (RevitThumbnailReader.TryReadToStream(stream, out thumbStream))
            {
                using (thumbStream)
                {
                    using (var image = new Bitmap(thumbStream))
                        thumbnail = new Bitmap(image);
                }
            }

            return thumbnail != null;
        }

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
        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
        {
            thumbnail = null;
            Stream thumbStream = null;
            if (RevitThumbnailReader.TryReadToStream(stream, out thumbStream))
            {
                using (thumbStream)
                {
                    // Frozen inside CreateBitmapSource, so the image can be handed to another
                    // thread once this returns.
                    thumbnail = CreateBitmapSource(thumbStream);
                }
            }

            return thumbnail != null;
        }
        #endregion

        /// <summary>
        /// Every option must be set between BeginInit and EndInit. WPF ignores or rejects changes
        /// after EndInit.
        /// </summary>
        private BitmapImage CreateBitmapSource(Stream stream)
        {
            var source = new BitmapImage();
            source.BeginInit();
            // IgnoreColorProfile skips embedded ICC profiles and PreservePixelFormat keeps the
            // PNG's own format, so the image is not converted on load.
            source.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
            // OnLoad reads the whole stream during EndInit. Callers rely on this, because they
            // dispose the stream as soon as this method returns.
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.StreamSource = stream;
            source.EndInit();
            // Freezing must come after EndInit. A frozen image is read-only and can be used from
            // threads other than the one that created it.
            source.Freeze(); // Makes it safe for multi-threading
            return source;
        }
    }
}
