namespace Sybelio.FileFormats.Images.HDR
{
    /// <summary>
    /// Pixels of a Radiance HDR image as 32-bit floats, R, G, B per pixel (12 bytes), rows from
    /// the top of the image down.
    /// </summary>
    public class HDRReadPixelsResult
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public byte[] Pixels { get; private set; }

        public HDRReadPixelsResult(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }
    }
}
