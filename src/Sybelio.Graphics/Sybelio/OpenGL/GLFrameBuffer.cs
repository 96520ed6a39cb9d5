using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Off-screen render target made of one color texture and a 24-bit depth renderbuffer. The GL
    /// context it was created in must be current for every call.
    /// </summary>
    public class GLFrameBuffer : GLFrameBufferBase
    {
        #region fields
        private GlTexture2D mTexture;
        private bool mIsUsingGlExtensions;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GLFrameBuffer"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        public GLFrameBuffer(Size size) : this(size, GLFrameBufferOptions.None) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="GLFrameBuffer"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="options">The options.</param>
        public GLFrameBuffer(Size size, GLFrameBufferOptions options) : base(options)
        {
            Size = size;
            Initialize();
        }

        /// <summary>
        /// Resizes the frame buffer size.
        /// </summary>
        /// <param name="size">The new size.</param>
        public void Resize(Size size)
        {
            // Both the color texture and the depth renderbuffer are reallocated to the new size.
            this.Size = size;
            var texturePixelFormat = PixelInternalFormat.Rgba8;
            if (IsUsingsRGB)
            {
                texturePixelFormat = (mOptions == GLFrameBufferOptions.sRGB)
                    ? PixelInternalFormat.Srgb8
                    : PixelInternalFormat.Srgb8Alpha8;
            }
            mTexture.Upload(Size, PixelFormat.Bgra, texturePixelFormat, PixelType.UnsignedByte, IntPtr.Zero);
            if (mIsUsingGlExtensions)
            {
                GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, mDepthbufferId);
                GL.Ext.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.DepthComponent24,
                    Size.Width, Size.Height);
                GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, 0);
            }
            else
            {
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, mDepthbufferId);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent24, Size.Width,
                    Size.Height);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);
            }
        }
        /// <summary>
        /// Resizes the frame buffer size.
        /// </summary>
        /// <param name="width">The new width.</param>
        /// <param name="height">The new height.</param>
        public void Resize(int width, int height)
        {
            Resize(new Size(width, height));
        }

        /// <summary>
        /// Changes the render target.
        /// </summary>
        /// <param name="texture">The texture to use as render target.</param>
        /// <param name="mipmapLevel">The mipmap level to use.</param>
        public void ChangeRenderTarget(GlTexture2D texture, int mipmapLevel = 0)
        {
            SetRenderTarget(texture.TextureID, texture.TextureTarget, mipmapLevel);
        }
        /// <summary>
        /// Changes the render target.
        /// </summary>
        /// <param name="texture">The texture cube map to use as render target.</param>
        /// <param name="face">The face of the cube map to use as render target.</param>
        /// <param name="mipmapLevel">The mipmap level to use.</param>
        public void ChangeRenderTarget(GLTextureCubeMap texture, GLTextureCubeMapFace face, int mipmapLevel = 0)
        {
            SetRenderTarget(texture.TextureID, (TextureTarget)face, mipmapLevel);
        }
        /// <summary>
        /// Changes the render target.
        /// </summary>
        /// <param name="texture">The texture cube map to use as render target.</param>
        /// <param name="faceIndex">Index of the face of the cube map to use as render target.</param>
        /// <param name="mipmapLevel">The mipmap level to use.</param>
        public void ChangeRenderTarget(GLTextureCubeMap texture, int faceIndex, int mipmapLevel = 0)
        {
            ChangeRenderTarget(texture, texture.GetFaceFromIndex(faceIndex), mipmapLevel);
        }
        /// <summary>
        /// Restores the default render target.
        /// </summary>
        public void RestoreDefaultRenderTarget()
        {
            SetRenderTarget(mTexture.TextureID, mTexture.TextureTarget, 0);
        }
        public override void WriteTo(ref WriteableBitmap image)
        {
            // Four bytes per pixel for BGRA, so a 640x480 buffer needs 1,228,800 bytes.
            var dataSize = Size.Width * Size.Height * 4;
            var data = new byte[dataSize];

            // Reads from the currently bound read framebuffer, so this buffer must be active
            // before the call.
            GL.ReadPixels(0, 0, Size.Width, Size.Height, PixelFormat.Bgra, PixelType.UnsignedByte, data);

            // A new bitmap is made only when there is none or its size differs; otherwise the
            // caller's bitmap is reused and overwritten.
            if (image == null || (image.Width != Size.Width || image.Height != Size.Height))
            {
                image = new WriteableBitmap(Size.Width, Size.Height, 96, 96, 
                    System.Windows.Media.PixelFormats.Pbgra32, BitmapPalettes.WebPalette);
            }

            image.Lock();

            var rect = new System.Windows.Int32Rect(0, 0, (int)image.Width, 1);
            // GL rows start at the bottom and bitmap rows start at the top, so each source row i
            // is written to row height - i - 1 to flip the image vertically.
            for (var i = 0; i < image.Height; i++)
            {
                rect.Y = (int)image.Height - (i) - 1;
                // The stride passed is the bitmap's own back buffer stride; it matches the 4-byte
                // packed source only because both formats use 4 bytes per pixel.
                image.WritePixels(rect, data, image.BackBufferStride, 0, i);
            }

            image.AddDirtyRect(new System.Windows.Int32Rect(0, 0, (int)image.Width, (int)image.Height));
            image.Unlock();
        }

        protected override void OnDispose()
        {
            mTexture.Dispose();
        }

        /// <summary>
        /// On any failure, the framebuffer, renderbuffer and texture made so far are released
        /// before the exception is rethrown.
        /// </summary>
        private void Initialize()
        {
            try
            {
                InitializeTexture();
                AllocateBuffers();
                // The color texture is attached before the depth buffer, so the completeness check
                // in the depth step sees both attachments.
                SetRenderTarget(mTexture.TextureID, mTexture.TextureTarget, 0);
                TryInitializeDepthBuffer();
            }
            catch (Exception)
            {
                ReleaseResources();
                throw;
            }
        }

        private void InitializeTexture()
        {
            mTexture = GLTexture2DFactory.Create(
                TextureWrapMode.Repeat,
                TextureWrapMode.Repeat,
                TextureMinFilter.Nearest,
                TextureMagFilter.Nearest);

            var texturePixelFormat = PixelInternalFormat.Rgba8;
            // Enabling framebuffer sRGB is global GL state; it stays on after this buffer is
            // disposed.
            if (IsUsingsRGB)
            {
                GL.Enable(EnableCap.FramebufferSrgb);
                // Only the plain sRGB option drops alpha; any other sRGB option keeps an 8-bit
                // alpha channel.
                texturePixelFormat = (mOptions == GLFrameBufferOptions.sRGB)
                    ? PixelInternalFormat.Srgb8
                    : PixelInternalFormat.Srgb8Alpha8;
            }

            // A zero data pointer allocates storage without uploading any pixels.
            mTexture.Upload(Size, PixelFormat.Bgra, texturePixelFormat, PixelType.UnsignedByte, IntPtr.Zero);
        }
        /// <summary>
        /// Binding leaves this framebuffer and renderbuffer current, which the attach and storage
        /// calls that follow rely on.
        /// </summary>
        private void AllocateBuffers()
        {
            mFramebufferId = GL.GenFramebuffer();
            mDepthbufferId = GL.GenRenderbuffer();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mFramebufferId);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, mDepthbufferId);
        }
        /// <summary>
        /// The core path is tried first. If it throws, the extension path is used and remembered,
        /// so later Resize and SetRenderTarget calls take the matching branch. A check that returns
        /// incomplete without throwing does not switch paths.
        /// </summary>
        private void TryInitializeDepthBuffer()
        {
            bool success = false;
            try
            {
                success = InitalizeDepthBuffer_WithoutGLExtensions();
            }
            catch (Exception)
            {
                success = InitalizeDepthBuffer_WithGLExtentions();
                mIsUsingGlExtensions = true;
            }

            if (!success)
            {
                throw new Exception($"Frame buffer initialization failed");
            }
        }
        private bool InitalizeDepthBuffer_WithoutGLExtensions()
        {
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, mDepthbufferId);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent24, Size.Width, Size.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, mDepthbufferId);

            return IsComplete();
        }
        private bool InitalizeDepthBuffer_WithGLExtentions()
        {
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, mDepthbufferId);
            GL.Ext.RenderbufferStorage(RenderbufferTarget.RenderbufferExt, RenderbufferStorage.DepthComponent24, Size.Width, Size.Height);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, 0);

            GL.Ext.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.RenderbufferExt, mDepthbufferId);

            return IsComplete();
        }

        /// <summary>
        /// When the extension flag is set this uses the extension call, and otherwise the core
        /// call.
        /// </summary>
        private void SetRenderTarget(int textureID, TextureTarget target, int mipmapLevel)
        {
            if(mIsUsingGlExtensions)
            {
                GL.Ext.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, target,
                    textureID, mipmapLevel);
            }
            else
            {
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, target, textureID, mipmapLevel);
            }
        }

        private void ReleaseResources()
        {
            DeleteAllocatedBuffers();
            if (mTexture != null)
            {
                mTexture.Dispose();
            }
        }
    }
}
