/*
 * Maps a rendering quality level to a square Substance texture size, doubling the edge length at
 * each step from Low (512) through Mid (1024) to High (2048).
 */
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal static class SBSRenderingQualityService
    {
        /// <summary>
        /// Any value other than Low, Normal or High falls to the largest size, 4096.
        /// </summary>
        public static SBSImageSize GetTextureSize(RenderingQuality renderingQuality)
        {
            switch (renderingQuality)
            {
                case RenderingQuality.Low:
                    return SBSImageSize.Size512x512;
                case RenderingQuality.Mid:
                    return SBSImageSize.Size1024x1024;
                case RenderingQuality.High:
                    return SBSImageSize.Size2048x2048;
                // Any value not matched above, including a numeric value cast to the enum that has
                // no name, lands here and gets 4096 square.
                default:
                    return SBSImageSize.Size4096x4096;
            }
        }
    }
}
