/*
 * Wraps an OpenGL 2D texture. The constructor applies wrap and filter settings from a
 * GLTexture2DParameters, and each Upload overload records the image size and hands the pixels at
 * mip level 0 to the base class's UploadCore. Every GL call runs in a delegate passed to
 * ActivateForAction, and Size is set inside that same delegate alongside the upload.
 * GLTexture2DParameters carries the settings, with Repeat wrapping and Nearest filtering as
 * defaults.
 */
using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GlTexture2D : GLTextureBase
    {
        /// <summary>
        /// Size.Empty until an Upload delegate runs; after that it holds the width and height of
        /// the latest upload.
        /// </summary>
        public Size Size { get; private set; }

        /// <summary>
        /// Chains to a null texture unit and default parameters.
        /// </summary>
        public GlTexture2D() : this(null)
        { }

        public GlTexture2D(TextureUnit? textureUnit)
            : this(textureUnit, new GLTexture2DParameters())
        { }

        /// <summary>
        /// The GenerateMipmaps flag goes to the base constructor, while the wrap and filter values
        /// are applied here through InitializeGLTexture.
        /// </summary>
        public GlTexture2D(TextureUnit? textureUnit, GLTexture2DParameters textureParams)
            : base(TextureTarget.Texture2D, textureUnit, textureParams.GenerateMipmaps)
        {
            Size = Size.Empty;
            InitializeGLTexture(textureParams);
        }

        /// <summary>
        /// Takes the size from the bitmap and uploads it at level 0 with the BbraUByte pixel
        /// settings.
        /// </summary>
        public void Upload(Bitmap bmp, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            Action bindAction = delegate
            {
                Size = bmp.Size;
                UploadCore(TextureTarget, bmp, GLTexturePixelSettings.BbraUByte, uploadOptions, 0);
            };
            ActivateForAction(bindAction);
        }

        /// <summary>
        /// The caller describes the pixel layout. Size is assigned before UploadCore, which reads
        /// it back as the dimensions.
        /// </summary>
        public void Upload(Size size, GLTexturePixelSettings pixelSettings, IntPtr pixels)
        {
            Action bindAction = delegate
            {
                Size = size;
                UploadCore(TextureTarget, Size, pixelSettings, pixels, 0);
            };
            ActivateForAction(bindAction);
        }

        public void Upload(Size size, GLTexturePixelSettings pixelSettings, byte[] pixels)
        {
            Action bindAction = delegate
            {
                Size = size;
                UploadCore(TextureTarget, Size, pixelSettings, pixels, 0);
            };
            ActivateForAction(bindAction);
        }

        /// <summary>
        /// Builds a GLTexturePixelSettings from the three format values, passed in the order pixel
        /// type, format, internal format.
        /// </summary>
        public void Upload(Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, IntPtr pixels)
        {
            Action bindAction = delegate
            {
                Size = size;
                UploadCore(TextureTarget, Size, new GLTexturePixelSettings(pixelType, format, internalFormat), pixels, 0);
            };
            ActivateForAction(bindAction);
        }

        public void Upload(Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
        {
            Action bindAction = delegate
            {
                Size = size;
                UploadCore(TextureTarget, Size, new GLTexturePixelSettings(pixelType, format, internalFormat), pixels, 0);
            };
            ActivateForAction(bindAction);
        }

        /// <summary>
        /// Sets S and T wrapping and the minification and magnification filters on TextureTarget,
        /// casting each enum to int as TexParameter expects.
        /// </summary>
        private void InitializeGLTexture(GLTexture2DParameters textureParams)
        {
            Action bindAction = delegate
            {
                GL.TexParameter(TextureTarget, TextureParameterName.TextureWrapS, (int)textureParams.WrapS);
                GL.TexParameter(TextureTarget, TextureParameterName.TextureWrapT, (int)textureParams.WrapT);
                GL.TexParameter(TextureTarget, TextureParameterName.TextureMinFilter, (int)textureParams.MinFilter);
                GL.TexParameter(TextureTarget, TextureParameterName.TextureMagFilter, (int)textureParams.MagFilter);
            };
            ActivateForAction(bindAction);
        }
    }

    public class GLTexture2DParameters
    {
        public TextureWrapMode WrapS { get; set; }
        public TextureWrapMode WrapT { get; set; }
        public TextureMinFilter MinFilter { get; set; }
        public TextureMagFilter MagFilter { get; set; }
        public bool GenerateMipmaps { get; set; }

        /// <summary>
        /// Defaults are Repeat on both axes, Nearest for both filters and no mipmap generation.
        /// </summary>
        public GLTexture2DParameters(TextureWrapMode wrapS = TextureWrapMode.Repeat, TextureWrapMode wrapT = TextureWrapMode.Repeat, TextureMinFilter minFilter = TextureMinFilter.Nearest, TextureMagFilter magFilter = TextureMagFilter.Nearest, bool generateMipmaps = false)
        {
            WrapS = wrapS;
            WrapT = wrapT;
            MinFilter = minFilter;
            MagFilter = magFilter;
            GenerateMipmaps = generateMipmaps;
        }
    }
}
