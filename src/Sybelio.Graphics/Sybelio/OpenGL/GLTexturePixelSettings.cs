/*
 * Bundles the component type, client-side layout and GPU storage format that describe texture
 * pixel data; values are set only in the constructor, and three shared read-only presets cover
 * common layouts.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLTexturePixelSettings
    {
        public PixelType PixelType { get; private set;}
        public PixelFormat PixelFormat { get; private set;}
        public PixelInternalFormat PixelInternalFormat{ get; private set;}
        public GLTexturePixelSettings(PixelType pixelType, PixelFormat pixelFormat, PixelInternalFormat internalFormat)
        {
            this.PixelType = pixelType;
            this.PixelFormat = pixelFormat;
            this.PixelInternalFormat = internalFormat;
        }

        /// <summary>
        /// Eight-bit unsigned BGRA data stored in a four-component internal format.
        /// </summary>
        public readonly static GLTexturePixelSettings BbraUByte = new GLTexturePixelSettings(PixelType.UnsignedByte, PixelFormat.Bgra, PixelInternalFormat.Four);
        /// <summary>
        /// Float RGB input kept as 16-bit half floats per channel.
        /// </summary>
        public readonly static GLTexturePixelSettings Rgb16F = new GLTexturePixelSettings(PixelType.Float, PixelFormat.Rgb, PixelInternalFormat.Rgb16f);
        public readonly static GLTexturePixelSettings Rgba16F = new GLTexturePixelSettings(PixelType.Float, PixelFormat.Rgba, PixelInternalFormat.Rgba16f);
    }
}
