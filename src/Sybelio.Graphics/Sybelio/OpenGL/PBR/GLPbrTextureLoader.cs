using System.Drawing;
using System.IO;
using Sybelio.OpenGL.PBR;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Threading.Tasks;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Service for loading textures.
    /// </summary>
    public class GLPbrTextureLoader
    {
        /// <summary>
        /// Gets the default texture parameters which includes repeat wrapping and linear filtering.
        /// </summary>
        /// <returns></returns>
        public static GLTexture2DParameters GetDefaultTextureParameters()
        {
            // The constructor's Nearest filters are replaced by the initializer, so the result is
            // repeat wrapping, generated mipmaps, trilinear minification and linear magnification.
            return new GLTexture2DParameters(
                TextureWrapMode.Repeat,
                TextureWrapMode.Repeat,
                TextureMinFilter.Nearest,
                TextureMagFilter.Nearest,
                false)
            {
                GenerateMipmaps = true,
                MinFilter = TextureMinFilter.LinearMipmapLinear,
                MagFilter = TextureMagFilter.Linear
            };
        }

        /// <summary>
        /// Gets the default texture parameters.
        /// </summary>
        public GLTexture2DParameters TextureParameters { get; private set; }

        /// <summary>
        /// Gets whether the image should be flipped vertically.
        /// </summary>
        public bool FlipImagesVertically { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GLPbrTextureLoader"/> class.
        /// </summary>
        public GLPbrTextureLoader(bool flipImagesVertically, GLTexture2DParameters textureParameters = null)
        {
            this.FlipImagesVertically = flipImagesVertically;
            // A null argument selects the defaults, so TextureParameters is never null after
            // construction.
            this.TextureParameters = textureParameters == null ? GetDefaultTextureParameters() : textureParameters;
        }

        /// <summary>
        /// Loads a texture from a bitmap and returns the output.
        /// </summary>
        /// <param name="bmp">The bmp.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadMap(Bitmap bmp, bool? flipVertically = null)
        {
            return this.LoadMap(bmp, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the map.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadMap(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;

            if (this.ShouldFlipImage(flipVertically))
            {
                // Flipping copies the pixels into a new array and leaves bmp untouched; the caller
                // still owns and disposes bmp.
                byte[] flippedYAxisImage = GLTextureImageService.FlipYAxis(bmp);

                glTexture2D = GLTexture2DFactory.Create(textureParameters);
                // The flipped buffer is uploaded as BGRA with four unsigned bytes per pixel, so
                // FlipYAxis must return Width * Height * 4 bytes in that order; for example a
                // 256x128 image needs 131072 bytes.
                glTexture2D.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, flippedYAxisImage);
            }
            else
            {
                glTexture2D = GLTexture2DFactory.FromImage(bmp, textureParameters);
            }
            return glTexture2D;
        }

        /// <summary>
        /// Loads the depth map from height map.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadDepthMapFromHeightMap(Bitmap bmp, bool? flipVertically)
        {
            return this.LoadDepthMapFromHeightMap(bmp, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the depth map from height map.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadDepthMapFromHeightMap(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically)
        {
            // The inverted copy is a new bitmap owned here and disposed after upload; the caller's
            // bitmap is left unchanged and still owned by the caller.
            using (Bitmap invertedBitmap = GLTextureImageService.CreateImageWithInvertPixelColors(bmp))
            {
                return this.LoadMap(invertedBitmap, textureParameters, flipVertically);
            }
        }

        /// <summary>
        /// Loads the map from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadMapFromStream(Stream stream, bool? flipVertically = null)
        {
            return this.LoadMapFromStream(stream, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the map from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public GlTexture2D LoadMapFromStream(Stream stream, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;

            // Image.FromStream keeps reading from the stream for the bitmap's lifetime, so the
            // stream must stay open until this block ends; the stream itself is not disposed here.
            using (Bitmap bitmapFromStream = (Bitmap)Image.FromStream(stream))
            {
                if (this.ShouldFlipImage(flipVertically))
                {
                    byte[] flippedYAxisImage = GLTextureImageService.FlipYAxis(bitmapFromStream);

                    glTexture2D = GLTexture2DFactory.Create(textureParameters);
                    glTexture2D.Upload(new Size(bitmapFromStream.Width, bitmapFromStream.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, flippedYAxisImage);
                }
                else
                {
                    glTexture2D = GLTexture2DFactory.FromImage(bitmapFromStream, textureParameters);
                }
            }

            return glTexture2D;
        }

        /// <summary>
        /// Loads the texture from pixels array.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="format">The format.</param>
        /// <param name="internalFormat">The internal format.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="pixels">The pixels.</param>
        /// <returns></returns>
        public GlTexture2D LoadMapFromPixels(Size size, PixelFormat format, PixelInternalFormat internalFormat, PixelType pixelType, byte[] pixels)
        {
            // This always uses the loader's TextureParameters, and the pixels are passed through
            // as given: no vertical flip is applied, whatever FlipImagesVertically says.
            GlTexture2D glTexture2D = GLTexture2DFactory.Create(TextureParameters);
            glTexture2D.Upload(size, format, internalFormat, pixelType, pixels);
            return glTexture2D;
        }

        /// <summary>
        /// Loads the map asynchronous.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadMapAsync(Bitmap bmp, bool? flipVertically = null)
        {
            return this.LoadMapAsync(bmp, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the depth map from height map asynchronous.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadDepthMapFromHeightMapAsync(Bitmap bmp, bool? flipVertically = null)
        {
            return this.LoadDepthMapFromHeightMapAsync(bmp, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the depth map from height map from file asynchronous.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadDepthMapFromHeightMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            return this.LoadDepthMapFromHeightMapFromFileAsync(filePath, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the map from file asynchronous.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            return this.LoadMapFromFileAsync(filePath, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the map from stream asynchronous.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadMapFromStreamAsync(Stream stream, bool? flipVertically = null)
        {
            return this.LoadMapFromStreamAsync(stream, this.TextureParameters, flipVertically);
        }

        /// <summary>
        /// Loads the optional map from file asynchronous.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="defaultColorIfNotFound">The default color if not found.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public Task<GlTexture2D> LoadOptionalMapFromFileAsync(string filePath, Color4 defaultColorIfNotFound, bool? flipVertically = null)
        {
            return this.LoadOptionalMapFromFileAsync(filePath, this.TextureParameters, defaultColorIfNotFound, flipVertically);
        }

        /// <summary>
        /// Loads the map asynchronous.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public async Task<GlTexture2D> LoadMapAsync(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;
            if (this.ShouldFlipImage(flipVertically))
            {
                byte[] flippedYAxisImage = await GLTextureImageService.FlipYAxisAsync(bmp);
                glTexture2D = GLTexture2DFactory.Create(textureParameters);
                glTexture2D.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, flippedYAxisImage);
            }
            else
            {
                glTexture2D = GLTexture2DFactory.FromImage(bmp, textureParameters);
            }

            return glTexture2D;
        }

        /// <summary>
        /// Loads the depth map from height map asynchronous.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public async Task<GlTexture2D> LoadDepthMapFromHeightMapAsync(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            // The using block spans the await, so the inverted bitmap stays alive until
            // LoadMapAsync has uploaded it.
            using (Bitmap invertedBitmap = GLTextureImageService.CreateImageWithInvertPixelColors(bmp))
            {
                return await this.LoadMapAsync(invertedBitmap, textureParameters, flipVertically);
            }
        }

        /// <summary>
        /// Loads the depth map from height map from file asynchronous.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public async Task<GlTexture2D> LoadDepthMapFromHeightMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;

            // The file is checked here rather than letting the load fail, so a missing height map
            // yields a 256x256 grey texture instead of an exception; a file that exists but cannot
            // be decoded still throws.
            if (File.Exists(filePath))
            {
                // The bitmap is disposed when this block ends, which is only after the awaited
                // depth-map load has finished uploading, so the upload never reads a disposed
                // image.
                using (Bitmap bmp = await Task.Run(() => (Bitmap)Image.FromFile(filePath)))
                {
                    glTexture2D = await this.LoadDepthMapFromHeightMapAsync(bmp, textureParameters, flipVertically);
                    return glTexture2D;
                }
            }
            else
            {
                // The grey fallback is always 256x256 and ignores textureParameters.
                glTexture2D = GLTexture2DFactory.CreateGrayTexture(new Size(256, 256));
            }

            return glTexture2D;
        }

        /// <summary>
        /// Loads the map from file asynchronous.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public async Task<GlTexture2D> LoadMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            // Unlike the optional and depth-map file loaders, this one does not check File.Exists,
            // so a missing path throws from the FileStream constructor and no fallback texture is
            // made.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return await this.LoadMapFromStreamAsync(fileStream, textureParameters, flipVertically);
            }
        }

        /// <summary>
        /// Loads the map from stream asynchronous.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="flipVertically">The flip vertically override parameter.</param>
        /// <returns></returns>
        public async Task<GlTexture2D> LoadMapFromStreamAsync(Stream stream, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;

            // Decoding runs on a thread-pool thread, but the texture creation and upload after the
            // await run on whatever context resumes the method; GL calls need the thread that owns
            // the GL context, so callers should await from that thread.
            using (Bitmap bitmapFromStream = await Task.Run(() => (Bitmap)Image.FromStream(stream)))
            {
                if (this.ShouldFlipImage(flipVertically))
                {
                    byte[] flippedYAxisImage = await GLTextureImageService.FlipYAxisAsync(bitmapFromStream);

                    glTexture2D = GLTexture2DFactory.Create(textureParameters);
                    glTexture2D.Upload(new Size(bitmapFromStream.Width, bitmapFromStream.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, flippedYAxisImage);
                }
                else
                {
                    glTexture2D = GLTexture2DFactory.FromImage(bitmapFromStream, textureParameters);
                }
            }

            return glTexture2D;
        }

        /// <summary>
        /// Loads an optional texture from file asynchronous with a optional default color to use if the
        /// texture path is not found.
        /// </summary>
        /// <param name="filePath">The path of the image.</param>
        /// <param name="textureParameters">The texture parameters.</param>
        /// <param name="defaultColorIfNotFound">The default color to use if not found.</param>
        /// <param name="flipVertically">Boolean to indicate whether to flip the image vertically.</param>
        /// <returns>The instance of GlTexture2D object.</returns>
        public async Task<GlTexture2D> LoadOptionalMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, Color4 defaultColorIfNotFound, bool? flipVertically = null)
        {
            GlTexture2D glTexture2D = null;

            // A missing file is not an error: the caller gets a 256x256 texture filled with
            // defaultColorIfNotFound, so callers cannot tell a fallback from a loaded map by the
            // return value alone.
            if (File.Exists(filePath))
            {
                using (Bitmap bmp = await Task.Run(() => (Bitmap)Image.FromFile(filePath)))
                {
                    if (this.ShouldFlipImage(flipVertically))
                    {
                        byte[] flippedYAxisImage = await GLTextureImageService.FlipYAxisAsync(bmp);
                        glTexture2D = GLTexture2DFactory.Create(textureParameters);
                        glTexture2D.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, flippedYAxisImage);
                    }
                    else
                    {
                        glTexture2D = GLTexture2DFactory.FromImage(bmp, textureParameters);
                    }
                }
            }
            else
            {
                // The colour fallback is always 256x256 and is built without textureParameters.
                glTexture2D = GLTexture2DFactory.CreateTextureWithColor(256, 256, defaultColorIfNotFound);
            }

            return glTexture2D;
        }

        /// <summary>
        /// The per-call argument wins whenever it has a value, including false, so a caller can
        /// disable flipping on a loader built with flipping on; null falls back to the loader-wide
        /// setting.
        /// </summary>
        private bool ShouldFlipImage(bool? flipVerticallyOverrideParam)
        {
            if (flipVerticallyOverrideParam != null)
            {
                return (bool)flipVerticallyOverrideParam;
            }

            return this.FlipImagesVertically;
        }
    }
}
