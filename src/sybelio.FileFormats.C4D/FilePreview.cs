/*
 * Managed copy of the native preview struct; data points to its unmanaged pixel buffer.
 */
using System;

namespace Sybelio.FileFormats.C4D
{   
    internal struct FilePreview
    {
        public ColorMode ColorMode;
        public int Width;
        public int Height;
        public int BitsPerPixel;
        public int PixelsSizeInBytes;

        public IntPtr data;
    }
}
