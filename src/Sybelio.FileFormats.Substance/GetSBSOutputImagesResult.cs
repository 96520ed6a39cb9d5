using System.Runtime.InteropServices;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// What GetOutputImages returns from the native library: the rendered images and the
    /// material's inputs as they stood after rendering, released with ReleaseOutputImages once
    /// copied.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct GetSBSOutputImagesResult
    {
        public SBSOutputImagesNative OutputImages;
        public int InputsCount;
        /// <summary>
        /// Points to InputsCount consecutive SBSInputMetadataNative records.
        /// </summary>
        public System.IntPtr Inputs;
    }
}
