/*
 * Wraps a GL cube-map texture. The constructors set its filtering and wrap parameters once, and
 * the upload methods send pixel data to one of its six faces. Integer face indices are turned into
 * face enum values. Every upload path ends in the base class's UploadCore, run inside
 * ActivateForAction, so the cube map is bound during the upload and the previous binding is put
 * back afterwards. When ShouldGenerateMipmaps is set, each face upload regenerates mipmaps for the
 * whole cube map.
 */
using System;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.IO;

namespace Sybelio.OpenGL
{
    public class GLTextureCubeMap : GLTextureBase
    {
        /// <summary>
        /// A fixed count, so the valid indices for GetFaceFromIndex are 0 to 5.
        /// </summary>
        public int FacesCount
        {
            get
            {
               return 6;
            }
        }

        #region Ctor
        public GLTextureCubeMap() : this(null)
        {
           
        }

        /// <summary>
        /// Defaults to clamp-to-edge on all three wrap axes and linear min and mag filters, so
        /// lookups near a face edge do not wrap around to the opposite side.
        /// </summary>
        public GLTextureCubeMap(
            TextureUnit? textureUnit)

            : this(
            textureUnit,
            new GLTextureCubeMapParameters(
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
                OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
                OpenTK.Graphics.OpenGL.TextureMinFilter.Linear,
                OpenTK.Graphics.OpenGL.TextureMagFilter.Linear,
                false
           ))
        {

        }

        public GLTextureCubeMap(
            TextureUnit? textureUnit, GLTextureCubeMapParameters textureParams)
            :  base(TextureTarget.TextureCubeMap, textureUnit, textureParams.GenerateMipmaps)
        {
            // The base constructor has already generated the texture name, so the parameters can
            // be applied to it here; the mipmap flag comes from textureParams.GenerateMipmaps.
            InitializeGLTexture(textureParams);
        }
        #endregion

        /// <summary>
        /// Relies on the cube-face enum values being consecutive from +X, so index 2 gives +Y.
        /// Out-of-range indices give undefined enum values.
        /// </summary>
        public GLTextureCubeMapFace GetFaceFromIndex(int face)
        {
            return (GLTextureCubeMapFace)((int)GLTextureCubeMapFace.Right + face);
        }

        #region UploadFace
        public void UploadFace(
            int face,
            Size size,
            GLTexturePixelSettings pixelSettings,
            byte[] pixels)
        {
            // The index overloads only convert the index through GetFaceFromIndex and then take
            // the same path as the enum overloads.
            UploadFace(
                GetFaceFromIndex(face),
                size,
                pixelSettings,
                pixels);
        }

        public void UploadFace(
            int face,
            Size size,
            GLTexturePixelSettings pixelSettings,
            IntPtr pixels)
        {
            UploadFace(
                GetFaceFromIndex(face),
                size,
                pixelSettings,
                pixels);
        }

        /// <summary>
        /// Binds the cube map for the upload, then restores the previous cube-map binding.
        /// </summary>
        public void UploadFace(
          GLTextureCubeMapFace face,
          Size size,
          GLTexturePixelSettings pixelSettings,
          byte[] pixels)
        {
            ActivateForAction(
                () =>
                {
                    // The face value is cast and passed as the TexImage2D target, so only that
                    // face is written while the cube map as a whole is bound.
                    UploadCore(
                        (TextureTarget)face,
                        size,
                        pixelSettings,
                        pixels);
                });
        }

        public void UploadFace(
           GLTextureCubeMapFace face,
           Size size,
           GLTexturePixelSettings pixelSettings,
           IntPtr pixels)
        {
            ActivateForAction(
                () =>
                {
                    // The caller must keep the memory behind pixels valid and large enough until
                    // this returns; for example, a 256x256 face with 4-byte pixels needs 262144
                    // bytes.
                    UploadCore(
                        (TextureTarget)face,
                        size,
                        pixelSettings,
                        pixels);
                });
        }

        public void UploadFaceFromImage(GLTextureCubeMapFace face, System.Drawing.Bitmap bmp, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            ActivateForAction(
                () =>
                {
                    // The bitmap overload of UploadCore locks and unlocks the bitmap itself, and
                    // it applies the FlipY option when that flag is set.
                    UploadCore(
                        (TextureTarget)face,
                        bmp,
                        GLTexturePixelSettings.BbraUByte,
                        uploadOptions);
                });
        }

        public void UploadFaceFromImage(int face, System.Drawing.Bitmap bmp, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            UploadFaceFromImage(GetFaceFromIndex(face), bmp, uploadOptions);
        }

        /// <summary>
        /// Opens the file with read sharing. Both the stream and the bitmap are released before
        /// returning.
        /// </summary>
        public void UploadFaceFromFile(string filePath, GLTextureCubeMapFace face, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            // The bitmap is disposed before the stream, because a Bitmap built from a stream needs
            // that stream to stay open while the bitmap is in use.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var bmp = new Bitmap(fs))
                {
                    UploadFaceFromImage(face, bmp, uploadOptions);
                }
            }
        }

        /// <summary>
        /// The caller keeps ownership of the stream, which must stay open and readable until this
        /// returns.
        /// </summary>
        public void UploadFaceFromImageStream(Stream stream, GLTextureCubeMapFace face, GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None)
        {
            using (var bmp = new Bitmap(stream))
            {
                UploadFaceFromImage(face, bmp, uploadOptions);
            }

           
        }
        #endregion

        #region Private
        /// <summary>
        /// Cube maps sample across three coordinates, so the R wrap mode is set here as well as S
        /// and T.
        /// </summary>
        void InitializeGLTexture(GLTextureCubeMapParameters textureParams)
        {
           // Runs once at construction, before any face has data. These parameters are stored on
           // the texture object, so later face uploads keep them.
           ActivateForAction(
                () =>
                {
                    // A mipmapped min filter needs mipmap levels, so it has to be paired with
                    // GenerateMipmaps set in the parameters.
                    GL.TexParameter(TextureTarget, TextureParameterName.TextureMinFilter, (int)textureParams.MinFilter);
                    GL.TexParameter(TextureTarget, TextureParameterName.TextureMagFilter, (int)textureParams.MagFilter);

                    GL.TexParameter(TextureTarget, TextureParameterName.TextureWrapS, (int)textureParams.WrapS);
                    GL.TexParameter(TextureTarget, TextureParameterName.TextureWrapT, (int)textureParams.WrapT);
                    GL.TexParameter(TextureTarget, TextureParameterName.TextureWrapR, (int)textureParams.WrapR);
                });
        }
        #endregion
    }
}
