using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// What GetOutputImages returns from the native library: the rendered images, released with
    /// ReleaseOutputImages once copied.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct GetSBSOutputImagesResult
    {
        public SBSOutputImagesNative OutputImages;
    }
}
