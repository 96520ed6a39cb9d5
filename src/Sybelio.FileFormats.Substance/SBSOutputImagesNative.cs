using System;
using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// Sequential layout with 8-byte packing must match the native struct, so don't reorder fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct SBSOutputImagesNative
    {
        //Number of output images
        public int ImagesCount;
        //Array of output images
        public IntPtr Images;

    }
}
