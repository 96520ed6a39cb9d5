/*
 * Bundles the three format values that GL.TexImage2D needs: the client pixel type, the client
 * pixel format and the internal storage format. It also offers presets for BGRA bytes and for
 * 16-bit float RGB and RGBA. Instances are immutable once built.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLTexturePixelSettings
    {
        public PixelType PixelType { get; private set; }
        public PixelFormat PixelFormat { get; private set; }
        public PixelInternalFormat PixelInternalFormat { get; private set; }

        public GLTexturePixelSettings(PixelType pixelType, PixelFormat pixelFormat, PixelInternalFormat internalFormat)
        {
            PixelType = pixelType;
            PixelFormat = pixelFormat;
            PixelInternalFormat = internalFormat;
        }

        #region Static methods
        /// <summary>
        /// BGRA bytes stored with internal format Four, that is, four components. This matches the
        /// B, G, R, A byte order that a Format32bppArgb bitmap lock gives.
        /// </summary>
        public static readonly GLTexturePixelSettings BbraUByte = new GLTexturePixelSettings(
                PixelType.UnsignedByte,
                PixelFormat.Bgra,
                PixelInternalFormat.Four);

        /// <summary>
        /// Float RGB data stored as half-float components.
        /// </summary>
        public static readonly GLTexturePixelSettings Rgb16F = new GLTexturePixelSettings(
                PixelType.Float,
                PixelFormat.Rgb,
                PixelInternalFormat.Rgb16f);

        public static readonly GLTexturePixelSettings Rgba16F = new GLTexturePixelSettings(
               PixelType.Float,
               PixelFormat.Rgba,
               PixelInternalFormat.Rgba16f);
        #endregion
    }
}
