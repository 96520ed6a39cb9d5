/*
 * Turns System.Drawing bitmaps, image files and streams into GL textures, using either one set of
 * texture parameters per loader or parameters passed per call. Each load path decides through
 * ShouldFlipImage whether to flip the image vertically. A flipped image is uploaded from a flipped
 * byte array as BGRA unsigned bytes; otherwise the bitmap is handed straight to
 * GLTexture2DFactory.FromImage. Height maps become depth maps by inverting their colors before
 * loading. The file-based optional loaders replace a missing file with a 256x256 solid-color
 * texture, while LoadMapFromFileAsync throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using Image = System.Drawing.Image;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrTextureLoader
    {
        public static GLTexture2DParameters GetDefaultTextureParameters()
        {
            // The object initializer runs after the constructor, so the Nearest filters passed in
            // are replaced. The result uses Repeat wrapping in both directions, trilinear
            // minification, linear magnification and generated mipmaps.
            return new GLTexture2DParameters(TextureWrapMode.Repeat, TextureWrapMode.Repeat, TextureMinFilter.Nearest, TextureMagFilter.Nearest, false)
            {
                GenerateMipmaps = true,
                MinFilter = TextureMinFilter.LinearMipmapLinear,
                MagFilter = TextureMagFilter.Linear,
            };
        }
        #region Properties
        public GLTexture2DParameters TextureParameters { get; private set; }
        public bool FlipImagesVertically { get; private set; }

        #endregion
        #region Constructors
        public GLPbrTextureLoader(bool flipImagesVertically, GLTexture2DParameters textureParameters = null)
        {
            FlipImagesVertically = flipImagesVertically;
            // A null argument selects the defaults from GetDefaultTextureParameters, so
            // TextureParameters is never null after construction.
            TextureParameters = textureParameters == null ? GetDefaultTextureParameters() : textureParameters;
        }
        #endregion

        #region Methods
        #region LoadMap



        /// <summary>
        /// Overloads without a parameters argument pass the loader-wide TextureParameters on to the
        /// matching overload.
        /// </summary>
        public GlTexture2D LoadMap(Bitmap bmp, bool? flipVertically = null)
        {
            return LoadMap(bmp, TextureParameters, flipVertically);
        }

        public GlTexture2D LoadMap(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D tex = null;
            // Example: with FlipImagesVertically true and flipVertically set to false, the bitmap
            // is not flipped; with flipVertically left null, it is.
            if (ShouldFlipImage(flipVertically))
            {
                byte[] pixels = GLTextureImageService.FlipYAxis(bmp);
                tex = GLTexture2DFactory.Create(textureParameters);
                // The texture size is taken from the source bitmap, and the flipped bytes are
                // uploaded as four-component BGRA with one unsigned byte per channel.
                tex.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, pixels);
            }
            else
            {
                tex = GLTexture2DFactory.FromImage(bmp, textureParameters);
            }
            return tex;
        }

        public GlTexture2D LoadDepthMapFromHeightMap(Bitmap bmp, bool? flipVertically)
        {
            return LoadDepthMapFromHeightMap(bmp, TextureParameters, flipVertically);
        }

        public GlTexture2D LoadDepthMapFromHeightMap(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically)
        {
            GlTexture2D tex = null;

            // The inverted copy is used only for the upload and is disposed as soon as LoadMap
            // returns.
            using (var depthMapBmp = GLTextureImageService.CreateImageWithInvertPixelColors(bmp))
            {
                tex = LoadMap(depthMapBmp, textureParameters, flipVertically);
            }

            return tex;
        }
        #endregion
        #region LoadMapAsync

        public Task<GlTexture2D> LoadMapAsync(Bitmap bmp, bool? flipVertically = null)
        {
            return LoadMapAsync(bmp, TextureParameters, flipVertically);
        }

        public Task<GlTexture2D> LoadDepthMapFromHeightMapAsync(Bitmap bmp, bool? flipVertically = null)
        {
            return LoadDepthMapFromHeightMapAsync(bmp, TextureParameters, flipVertically);
        }
        public Task<GlTexture2D> LoadDepthMapFromHeightMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            return LoadDepthMapFromHeightMapFromFileAsync(filePath, TextureParameters, flipVertically);
        }
        public Task<GlTexture2D> LoadMapFromFileAsync(string filePath, bool? flipVertically = null)
        {
            return LoadMapFromFileAsync(filePath, TextureParameters, flipVertically);
        }

        public Task<GlTexture2D> LoadMapFromStreamAsync(Stream stream, bool? flipVertically = null)
        {
            return LoadMapFromStreamAsync(stream, TextureParameters, flipVertically);
        }
        public Task<GlTexture2D> LoadOptionalMapFromFileAsync(string filePath, OpenTK.Graphics.Color4 defaultColorIfNotFound, bool? flipVertically = null)
        {
            return LoadOptionalMapFromFileAsync(filePath, TextureParameters, defaultColorIfNotFound, flipVertically);
        }


        /// <summary>
        /// Only the flip step is awaited. Texture creation and upload, and the whole unflipped
        /// path, run directly in this method.
        /// </summary>
        public async Task<GlTexture2D> LoadMapAsync(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D tex = null;

            if (ShouldFlipImage(flipVertically))
            {
                byte[] pixels = await GLTextureImageService.FlipYAxisAsync(bmp);
                tex = GLTexture2DFactory.Create(textureParameters);
                tex.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, pixels);
            }
            else
            {
                tex = GLTexture2DFactory.FromImage(bmp, textureParameters);
            }

            return tex;
        }

        public async Task<GlTexture2D> LoadDepthMapFromHeightMapAsync(Bitmap bmp, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            using (var depthMapBmp = GLTextureImageService.CreateImageWithInvertPixelColors(bmp))
            {
                // Awaiting inside the using block keeps the inverted bitmap alive until loading
                // finishes. Returning the task without awaiting would dispose the bitmap while it
                // is still being read.
                return await LoadMapAsync(depthMapBmp, textureParameters, flipVertically);
            }
        }
        public async Task<GlTexture2D> LoadDepthMapFromHeightMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D tex = null;

            // A missing file gives a 256x256 gray texture rather than an exception.
            if (!File.Exists(filePath))
            {
                tex = GLTexture2DFactory.CreateGrayTexture(new Size(256, 256));
            }
            else
            {
                // Decoding runs on the thread pool through Task.Run. The decoded image must be a
                // Bitmap, or the cast throws.
                using (var heightMapBmp = (Bitmap)await Task.Run(() => { return Image.FromFile(filePath); }))
                {
                    tex = await LoadDepthMapFromHeightMapAsync(heightMapBmp, textureParameters, flipVertically);
                }
            }

            return tex;
        }
        public async Task<GlTexture2D> LoadMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            // FileMode.Open throws when the file does not exist, so this path has no fallback,
            // unlike the optional loaders. FileShare.Read lets other readers open the file at the
            // same time.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return await LoadMapFromStreamAsync(fileStream, textureParameters, flipVertically);
            }
        }

        public async Task<GlTexture2D> LoadMapFromStreamAsync(Stream stream, GLTexture2DParameters textureParameters, bool? flipVertically = null)
        {
            GlTexture2D tex = null;

            // The stream is read from the thread pool and is not disposed here; the caller keeps
            // ownership of it. Only the decoded bitmap is disposed after the upload.
            using (var bmp = (Bitmap)await Task.Run(() => { return Image.FromStream(stream); }))
            {
                if (ShouldFlipImage(flipVertically))
                {

                    byte[] pixels = await GLTextureImageService.FlipYAxisAsync(bmp);
                    tex = GLTexture2DFactory.Create(textureParameters);
                    tex.Upload(new System.Drawing.Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, pixels);
                }
                else
                {
                    tex = GLTexture2DFactory.FromImage(bmp, textureParameters);
                }
            }

            return tex;
        }
        public async Task<GlTexture2D> LoadOptionalMapFromFileAsync(string filePath, GLTexture2DParameters textureParameters, Color4 defaultColorIfNotFound, bool? flipVertically = null)
        {
            GlTexture2D tex = null;

            // Same flip-or-direct logic as LoadMapFromStreamAsync, but the image is read from the
            // path, and it applies only when the file exists.
            if (File.Exists(filePath))
            {
                using (var bmp = (System.Drawing.Bitmap)await Task.Run(() => { return System.Drawing.Image.FromFile(filePath); }))
                {
                    if (ShouldFlipImage(flipVertically))
                    {
                        byte[] pixels = await GLTextureImageService.FlipYAxisAsync(bmp);
                        tex = GLTexture2DFactory.Create(textureParameters);
                        tex.Upload(new Size(bmp.Width, bmp.Height), PixelFormat.Bgra, PixelInternalFormat.Four, PixelType.UnsignedByte, pixels);
                    }
                    else
                    {
                        tex = GLTexture2DFactory.FromImage(bmp, textureParameters);
                    }
                }
            }
            else
            {
                // Fallback for a missing file: a 256x256 texture filled with the caller's color,
                // for example the builder's default AO or depth color.
                tex = GLTexture2DFactory.CreateTextureWithColor(256, 256, defaultColorIfNotFound);
            }

            return tex;
        }
        #endregion

        /// <summary>
        /// A non-null per-call value takes priority; null falls back to the flag fixed in the
        /// constructor.
        /// </summary>
        private bool ShouldFlipImage(bool? flipVerticallyOverrideParam)
        {
            if (flipVerticallyOverrideParam != null)
            {
                return flipVerticallyOverrideParam.Value;
            }
            return FlipImagesVertically;
        }
        #endregion

    }
}
