using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// How pixel bytes are laid out for a GL upload: the client format and type, and the texture's
    /// internal format.
    /// </summary>
    public class PixelFormatData
    {
        public PixelType PixelType { get; private set; }

        public PixelFormat PixelFormat { get; private set; }

        public PixelInternalFormat PixelInternalFormat { get; private set; }

        public PixelFormatData(PixelType pixelType, PixelFormat pixelFormat, PixelInternalFormat pixelInternalFormat)
        {
            PixelType = pixelType;
            PixelFormat = pixelFormat;
            PixelInternalFormat = pixelInternalFormat;
        }
    }
}
