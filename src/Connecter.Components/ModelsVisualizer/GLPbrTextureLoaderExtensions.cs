using System;
using System.Drawing;
using System.Threading.Tasks;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using MediaPixelFormats = System.Windows.Media.PixelFormats;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Uploads pixels read from a bitmap into a new texture made with the loader's parameters,
    /// with the rows reversed first when flipVertically is set (GL's first row is the bottom one);
    /// and tells the GL format of such pixels.
    /// </summary>
    internal static class GLPbrTextureLoaderExtensions
    {
        public static GlTexture2D LoadTextureFromPixels(this GLPbrTextureLoader loader, BitmapPixelData pixelData, bool flipVertically)
        {
            PixelFormat format;
            PixelType pixelType;
            PixelInternalFormat internalFormat;
            GetGLFormat(pixelData.PixelFormat, out format, out pixelType, out internalFormat);

            byte[] pixels = flipVertically ? FlipRows(pixelData) : pixelData.Pixels;
            return loader.LoadMapFromPixels(new Size(pixelData.Width, pixelData.Height), format, internalFormat, pixelType, pixels);
        }

        /// <summary>
        /// The upload stays on the calling thread, which owns the GL context.
        /// </summary>
        public static Task<GlTexture2D> LoadTextureFromPixelsAsync(this GLPbrTextureLoader loader, BitmapPixelData pixelData, bool flipVertically)
        {
            return Task.FromResult(loader.LoadTextureFromPixels(pixelData, flipVertically));
        }

        /// <summary>
        /// The GL upload format matching the pixels' format.
        /// </summary>
        public static GLTexturePixelSettings GetPixelFormatData(this BitmapPixelData pixelData)
        {
            PixelFormat format;
            PixelType pixelType;
            PixelInternalFormat internalFormat;
            GetGLFormat(pixelData.PixelFormat, out format, out pixelType, out internalFormat);
            return new GLTexturePixelSettings(pixelType, format, internalFormat);
        }

        private static void GetGLFormat(System.Windows.Media.PixelFormat mediaFormat, out PixelFormat format, out PixelType pixelType, out PixelInternalFormat internalFormat)
        {
            if (mediaFormat == MediaPixelFormats.Bgra32 || mediaFormat == MediaPixelFormats.Pbgra32 || mediaFormat == MediaPixelFormats.Bgr32)
            {
                format = PixelFormat.Bgra; pixelType = PixelType.UnsignedByte; internalFormat = PixelInternalFormat.Rgba;
            }
            else if (mediaFormat == MediaPixelFormats.Bgr24)
            {
                format = PixelFormat.Bgr; pixelType = PixelType.UnsignedByte; internalFormat = PixelInternalFormat.Rgb;
            }
            else if (mediaFormat == MediaPixelFormats.Rgb24)
            {
                format = PixelFormat.Rgb; pixelType = PixelType.UnsignedByte; internalFormat = PixelInternalFormat.Rgb;
            }
            else if (mediaFormat == MediaPixelFormats.Rgba64)
            {
                format = PixelFormat.Rgba; pixelType = PixelType.UnsignedShort; internalFormat = PixelInternalFormat.Rgba16;
            }
            else if (mediaFormat == MediaPixelFormats.Gray8)
            {
                format = PixelFormat.Red; pixelType = PixelType.UnsignedByte; internalFormat = PixelInternalFormat.R8;
            }
            else
            {
                throw new NotSupportedException("Pixel format not supported: " + mediaFormat);
            }
        }

        private static byte[] FlipRows(BitmapPixelData pixelData)
        {
            var flipped = new byte[pixelData.Pixels.Length];
            for (int row = 0; row < pixelData.Height; row++)
            {
                Buffer.BlockCopy(pixelData.Pixels, row * pixelData.Stride, flipped, (pixelData.Height - 1 - row) * pixelData.Stride, pixelData.Stride);
            }
            return flipped;
        }
    }
}
