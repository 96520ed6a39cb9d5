using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// A multisampled 2D texture, used as the colour target of a multisample frame buffer; its
    /// storage is allocated once, in the constructor.
    /// </summary>
    public class GLMultisampleTexture2D : GLTextureBase
    {
        public Size Size { get; private set; }

        public int SamplesCount { get; private set; }

        public GLMultisampleTexture2D(Size size, int samplesCount, PixelInternalFormat internalFormat, bool fixedSampleLocations)
            : base(TextureTarget.Texture2DMultisample, null, false)
        {
            Size = size;
            SamplesCount = samplesCount;

            GL.BindTexture(TextureTarget, TextureID);
            GL.TexImage2DMultisample(TextureTargetMultisample.Texture2DMultisample, samplesCount, internalFormat,
                size.Width, size.Height, fixedSampleLocations);
            GL.BindTexture(TextureTarget, 0);
        }
    }
}
