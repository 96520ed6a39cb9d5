/*
 * Holds a raw pixel buffer with its size, WPF pixel format and row stride in bytes; the array is
 * kept by reference.
 */
namespace Connecter
{
    public class BitmapPixelData
    {
        public int Stride { get; private set; }
        public byte[] Pixels { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public System.Windows.Media.PixelFormat PixelFormat { get; private set; }

        /// <summary>
        /// Derives the stride from the width via the format's GetStride.
        /// </summary>
        public BitmapPixelData(byte[] pixels, int width, int height, System.Windows.Media.PixelFormat pixelFormat)
        {
            Pixels = pixels;
            Stride = pixelFormat.GetStride(width);
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
        }

        /// <summary>
        /// Keeps the caller's stride, as BitmapPixelReader passes the one it copied with.
        /// </summary>
        public BitmapPixelData(byte[] pixels, int stride, int width, int height, System.Windows.Media.PixelFormat pixelFormat)
        {
            Pixels = pixels;
            Stride = stride;
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
        }
    }
}
