/*
 * Exported through MEF as the thumbnail reader for .c4d files. The path-based BitmapSource
 * overload asks C4DFilePreview for the preview stored in the file and copies its pixels into a
 * frozen 96-dpi Rgb24 WriteableBitmap. When that preview is empty it falls back to
 * FileThumbnailReader with the same path and size. The Bitmap overload builds on this one, and the
 * using block disposes the preview on both paths.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Core.Utils;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.C4D
{
    [Export(typeof(IThumbnailReader))]
    public class C4DFileReader : IThumbnailReader
    {
        #region Public properties

        /// <summary>
        /// The native helper reads from a file path only, so the stream overloads report no
        /// thumbnail.
        /// </summary>
        public bool CanReadFromStream => false;

        public IEnumerable<string> SupportedExtensions => new string[] { ".c4d" };

        #endregion

        #region Public methods

        /// <summary>
        /// The context is not used.
        /// </summary>
        public void Initialize(IApplicationContext context)
        { }

        /// <summary>
        /// Converts the BitmapSource result with ToBitmap; when that read fails, the out value is
        /// null and the result is false.
        /// </summary>
        public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
        {
            BitmapSource bitmapSource = null;

            if (ReadThumbnail(filePath, size, out bitmapSource))
            {
                thumbnail = bitmapSource.ToBitmap();

                return true;
            }

            thumbnail = null;

            return false;
        }

        public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            using (var preview = C4DFilePreview.CreatePreviewFromFile(filePath))
            {
                // With no embedded preview, the result comes from the shared file thumbnail
                // reader.
                if (preview.IsEmpty)                
                    return FileThumbnailReader.ReadThumbnail(filePath, size, out thumbnail);                
                
                var writableBitmap = new WriteableBitmap(preview.Width, preview.Height,
                    96d, 96d, System.Windows.Media.PixelFormats.Rgb24, null);

                // The pixel array is written as packed RGB rows, using the stride that
                // C4DFilePreview derives from its width.
                writableBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, preview.Width, preview.Height),
                    preview.Pixels, preview.Stride, 0);

                // Freezing makes the bitmap read-only, so other threads can use it.
                writableBitmap.Freeze();

                thumbnail = writableBitmap;

                return true;
            }
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
        {
            thumbnail = null;
            return false;
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
        {
            thumbnail = null;
            return false;
        }

        /// <summary>
        /// The renderer set active in the scene's render settings, as the native helper reads it.
        /// </summary>
        public C4DRenderer GetActiveRenderer(string filePath)
        {
            return MelangeManagedWrapper.GetActiveRenderer(filePath);
        }
        #endregion        
    }
}
