using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Sybelio.FileFormats.Core.Utils;
using Sybelio.FileFormats.Thumbnails;

namespace Sybelio.FileFormats.Core
{
    /// <summary>
    /// Base of the readers whose format the operating system's shell already previews: a reader
    /// names its extensions, the thumbnails come from the shell by file path. Streams are not
    /// read.
    /// </summary>
    public abstract class ThumbnailReaderBase : IThumbnailReader
    {
        public virtual bool CanReadFromStream
        {
            get { return false; }
        }

        public abstract IEnumerable<string> SupportedExtensions { get; }

        public virtual void Initialize(IApplicationContext context)
        {
        }

        public virtual bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
        {
            BitmapSource bitmapSource;
            if (ReadThumbnail(filePath, size, out bitmapSource))
            {
                thumbnail = bitmapSource.ToBitmap();
                return true;
            }

            thumbnail = null;
            return false;
        }

        public virtual bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            return FileThumbnailReader.ReadThumbnail(filePath, size, out thumbnail);
        }

        public virtual bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
        {
            thumbnail = null;
            return false;
        }

        public virtual bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
        {
            thumbnail = null;
            return false;
        }
    }
}
