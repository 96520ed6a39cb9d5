// Stand-in for the FreeImage .NET wrapper's FreeImageBitmap: a bitmap loaded from a file or a
// stream, written from the caller in 009 (AddImagePreviewsToItemAction reads Width and Height).
// Decoding is handed on to Magick.NET; an unreadable image throws.
using System;
using System.IO;
using ImageMagick;

namespace FreeImageAPI
{
    public class FreeImageBitmap : IDisposable
    {
        private MagickImage mImage;

        /// <summary>
        /// Loads the image file; throws when it is missing or can't be decoded.
        /// </summary>
        public FreeImageBitmap(string filename)
        {
            mImage = new MagickImage(filename);
        }

        /// <summary>
        /// Loads the image from the stream's current position; throws when it can't be decoded.
        /// </summary>
        public FreeImageBitmap(Stream stream)
        {
            mImage = FreeImage.Read(stream);
        }

        public int Width
        {
            get { return (int)Loaded.Width; }
        }

        public int Height
        {
            get { return (int)Loaded.Height; }
        }

        private MagickImage Loaded
        {
            get
            {
                if (mImage == null)
                    throw new ObjectDisposedException(nameof(FreeImageBitmap));
                return mImage;
            }
        }

        public void Dispose()
        {
            mImage?.Dispose();
            mImage = null;
        }
    }
}
