/*
 * Base for OpenGL textures. The constructor generates a GL texture name and records the target, an
 * optional texture unit and whether uploads should regenerate mipmaps. Each UploadCore overload
 * ends in DoUpload, which resets the unpack pixel-store state to tight defaults, runs
 * GL.TexImage2D with optional mipmap generation, then restores the earlier state. GenerateMipmaps
 * uses ActivateForAction to bind this texture for a moment and put the previous binding back.
 * Every call needs a current GL context.
 */
using System;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace Sybelio.OpenGL
{
    public class GLTextureBase : System.IDisposable, IGLTexture
    {
        public int TextureID { get; private set; }

        public TextureUnit? TextureUnit { get; set; }

        public TextureTarget TextureTarget { get; private set; }

        public bool ShouldGenerateMipmaps { get; private set; }

        #region Ctor
        public GLTextureBase(TextureTarget textureTarget, TextureUnit? textureUnit, bool generateMipmaps)
        {
            // GL never hands out name 0, so Dispose later uses 0 to mark a deleted texture.
            TextureID = GL.GenTexture();
            TextureTarget = textureTarget;
            ShouldGenerateMipmaps = generateMipmaps;
            TextureUnit = textureUnit;
            
        }
        #endregion
        
        #region Public
        public void AssignTextureUnit(TextureUnit unit)
        {
            TextureUnit = unit;
        }

        public void Activate()
        {
            // Without a stored unit, the texture is bound to whichever unit is active at the time.
            if (TextureUnit.HasValue)
            {
                GL.ActiveTexture(TextureUnit.Value);
            }

            GL.BindTexture(TextureTarget, TextureID);
        }

        public void Activate(TextureUnit unit)
        {
            // The given unit overrides the stored one for this call and stays active afterwards.
            GL.ActiveTexture(unit);
            GL.BindTexture(TextureTarget, TextureID);
        }

        public void GenerateMipmaps()
        {
            ActivateForAction(
                () =>
                {
                    // Setting the flag makes every later upload regenerate mipmaps as well.
                    ShouldGenerateMipmaps = true;
                    GL.GenerateMipmap(GetMipmapTarget());
                });
        }

        public void Dispose()
        {
            // Deleting only a nonzero id and then zeroing it makes repeated Dispose calls
            // harmless.
            if (TextureID != 0)
            {
                GL.DeleteTexture(TextureID);
                TextureID = 0;
            }
        }

        #endregion

        #region Protected
        protected void UploadCore(
            TextureTarget textureTarget, 
            System.Drawing.Bitmap bmp, 
            GLTexturePixelSettings pixelSettings,
            GLTextureUploadOptions uploadOptions = GLTextureUploadOptions.None,
            int mipmapLevel = 0)
        {
            // The bitmap is locked as 32bpp ARGB whatever its own format is. The locked bytes are
            // laid out B, G, R, A per pixel, with rows of width times 4 bytes.
            var data = bmp.LockBits(
                new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            try
            {
                if (uploadOptions.HasFlag(GLTextureUploadOptions.FlipY))
                {
                    var updatedBits = GLTextureImageService.FlipYAxis(data);
                    // The flipped data comes from GLTextureImageService, and its type picks which
                    // UploadCore overload runs.
                    UploadCore(textureTarget, bmp.Size, pixelSettings, updatedBits, mipmapLevel);
                    return;
                }

                UploadCore(textureTarget, bmp.Size, pixelSettings, data.Scan0, mipmapLevel);
            }
            finally
            {
                // The bitmap is unlocked in finally, so it is released even when the upload
                // throws.
                bmp.UnlockBits(data);
            }
        }

        protected void UploadCore(
            TextureTarget textureTarget,
            Size Size,
            GLTexturePixelSettings pixelSettings,
            IntPtr pixels,
            int mipmapLevel = 0)
        {
            DoUpload(
                () =>
                {
                    // The border must be 0. mipmapLevel chooses which level is written, and the
                    // pixel pointer must stay valid until this call returns.
                    GL.TexImage2D(
                        textureTarget,
                        mipmapLevel,
                        pixelSettings.PixelInternalFormat,
                        Size.Width,
                        Size.Height,
                        0,
                        pixelSettings.PixelFormat,
                        pixelSettings.PixelType,
                        pixels);

                    // The mipmap target follows the texture's own target, so cube-map faces use the cube map.
                    if (ShouldGenerateMipmaps)
                    {
                        GL.GenerateMipmap(GetMipmapTarget());
                    }
                });
        }

        protected void UploadCore(
            TextureTarget textureTarget,
            Size Size,
            GLTexturePixelSettings pixelSettings,
            byte[] pixels,
            int mipmapLevel = 0)
        {
            DoUpload(
                () =>
                {
                    // Pack alignment is also set to 1, and it remains 1 afterwards, because
                    // DoUpload restores only unpack state.
                    GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
                    GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

                    GL.TexImage2D<byte>(
                        textureTarget,
                        mipmapLevel,
                        pixelSettings.PixelInternalFormat,
                        Size.Width,
                        Size.Height,
                        0,
                        pixelSettings.PixelFormat,
                        pixelSettings.PixelType,
                        pixels);

                    // GL builds mipmaps from the base level, so this also replaces any higher
                    // level that was uploaded explicitly.
                    if (ShouldGenerateMipmaps)
                    {
                        GL.GenerateMipmap(GetMipmapTarget());
                    }
                });
        }

        protected GenerateMipmapTarget GetMipmapTarget()
        {
            // Any target other than Texture2D is treated as a cube map.
            if (TextureTarget == TextureTarget.Texture2D)
            {
                return GenerateMipmapTarget.Texture2D;
            }

            return GenerateMipmapTarget.TextureCubeMap;
        }

        protected GetPName GetTextureBindingParam()
        {
            if (TextureTarget == TextureTarget.Texture2D)
                return GetPName.TextureBinding2D;
            return GetPName.TextureBindingCubeMap;
        }

        protected void ActivateForAction(Action action)
        {
            // The texture bound before the action is recorded so it can be bound again afterwards,
            // even when the action throws.
            var lastBindTexture = GL.GetInteger(GetTextureBindingParam());

            try
            {
                Activate();
                action();
            }
            finally
            {
                // Rebinding is skipped when this texture was already bound. The active texture
                // unit that Activate may have changed is not restored.
                if (lastBindTexture != TextureID)
                {
                    GL.BindTexture(TextureTarget, lastBindTexture);
                }
            }
        }

        protected void DoUpload(Action uploadAction)
        {
            // The current unpack state is saved so that the caller's settings return after the
            // upload.
            var rowLength = GL.GetInteger(GetPName.UnpackRowLength);
            var skipPixels = GL.GetInteger(GetPName.UnpackSkipPixels);
            var skipRows = GL.GetInteger(GetPName.UnpackSkipRows);
            var lsbFirst = GL.GetInteger(GetPName.UnpackLsbFirst);
            var swapBytes = GL.GetInteger(GetPName.UnpackSwapBytes);
            var alignment = GL.GetInteger(GetPName.UnpackAlignment);

            try
            {
                GL.PixelStore(PixelStoreParameter.UnpackRowLength, 0);
                GL.PixelStore(PixelStoreParameter.UnpackSkipPixels, 0);
                GL.PixelStore(PixelStoreParameter.UnpackSkipRows, 0);
                GL.PixelStore(PixelStoreParameter.UnpackLsbFirst, 0);
                GL.PixelStore(PixelStoreParameter.UnpackSwapBytes, 0);
                // An alignment of 1 reads rows with no padding. For example, a 5-pixel RGB byte
                // row of 15 bytes would otherwise be read as 16 bytes.
                GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

                uploadAction();
            }
            finally
            {
                GL.PixelStore(PixelStoreParameter.UnpackRowLength, rowLength);
                GL.PixelStore(PixelStoreParameter.UnpackSkipPixels, skipPixels);
                GL.PixelStore(PixelStoreParameter.UnpackSkipRows, skipRows);
                GL.PixelStore(PixelStoreParameter.UnpackLsbFirst, lsbFirst);
                GL.PixelStore(PixelStoreParameter.UnpackSwapBytes, swapBytes);
                GL.PixelStore(PixelStoreParameter.UnpackAlignment, alignment);
            }
        }
        #endregion
    }
}
