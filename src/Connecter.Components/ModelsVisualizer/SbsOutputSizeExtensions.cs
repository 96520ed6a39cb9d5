/*
 * Maps the application's SbsOutputSize choices to the square SBSImageSize values used by the
 * Substance reader.
 */
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer
{
    static class SbsOutputSizeExtensions
    {
        /// <summary>
        /// Each size maps to the square with the same edge length, so Size1024 becomes
        /// Size1024x1024. Any value not listed, such as an out-of-range cast, falls back to 512x512
        /// instead of throwing.
        /// </summary>
        public static SBSImageSize GetOutputSize(this SbsOutputSize size)
        {
            switch (size)
            {
                case SbsOutputSize.Size32:
                    return SBSImageSize.Size32x32;
                case SbsOutputSize.Size64:
                    return SBSImageSize.Size64x64;
                case SbsOutputSize.Size128:
                    return SBSImageSize.Size128x128;
                case SbsOutputSize.Size256:
                    return SBSImageSize.Size256x256;
                case SbsOutputSize.Size512:
                    return SBSImageSize.Size512x512;
                case SbsOutputSize.Size1024:
                    return SBSImageSize.Size1024x1024;
                case SbsOutputSize.Size2048:
                    return SBSImageSize.Size2048x2048;
                case SbsOutputSize.Size4096:
                    return SBSImageSize.Size4096x4096;
                case SbsOutputSize.Size8192:
                    return SBSImageSize.Size8192x8192;
                default:
                    return SBSImageSize.Size512x512;
            }
        }
    }
}
