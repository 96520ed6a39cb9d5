namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// Square output sizes; each value is the side length in pixels.
    /// </summary>
    public enum SBSImageSize
    {
        Size32x32 = 32,
        Size64x64 = 64,
        Size128x128 = 128,
        Size256x256 = 256,
        Size512x512 = 512,
        Size1024x1024 = 1024,
        Size2048x2048 = 2048,
        Size4096x4096 = 4096,
        Size8192x8192 = 8192
    }
}
