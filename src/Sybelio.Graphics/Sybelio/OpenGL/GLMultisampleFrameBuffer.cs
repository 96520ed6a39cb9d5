/*
 * Renders into a multisample color texture plus a multisample 24-bit depth renderbuffer, and
 * resolves the result by blitting into a single-sample GLFrameBuffer. Construction creates the
 * texture, generates and binds the framebuffer and renderbuffer, attaches the color texture, then
 * allocates depth storage and checks completeness. If any step throws, the GL objects are freed
 * and the exception is rethrown. A resolve buffer must be attached with AttachBuffer before Blit()
 * or WriteTo, and mOwnsBuffer decides whether disposing this object also disposes that buffer.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Sybelio.OpenGL
{
    public class GLMultisampleFrameBuffer : GLFrameBufferBase
    {
        #region fields
        private GLFrameBuffer mFrameBuffer;
        private GLMultisampleTexture2D mTexture;
        /// <summary>
        /// When true, OnDispose also disposes mFrameBuffer.
        /// </summary>
        private bool mOwnsBuffer;
        #endregion

        public int SamplesCount { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GLMultisampleFrameBuffer"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="samplesCount">The number of multisamples to use.</param>
        public GLMultisampleFrameBuffer(Size size, int samplesCount) : this(size, samplesCount, GLFrameBufferOptions.None) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="GLMultisampleFrameBuffer"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="samplesCount">The number of multisamples to use.</param>
        /// <param name="options">The options.</param>
        public GLMultisampleFrameBuffer(Size size, int samplesCount, GLFrameBufferOptions options) : base(options)
        {
            Size = size;
            SamplesCount = samplesCount;
            // The try exists so that GL objects created before a failing step are released and not
            // left allocated.
            try
            {
                Initialize();
            }
            catch (Exception)
            {
                ReleaseResources();
                throw;
            }
        }

        /// <summary>
        /// Creats a resolve frame buffer and attaches it.
        /// </summary>
        public void AttachBuffer()
        {
            // The new resolve buffer has this buffer's size, uses default options and is owned by
            // this object. Its constructor binds its own framebuffer, so Activate is called
            // afterwards to make this buffer active again.
            AttachBuffer(new GLFrameBuffer(Size), true);
            Activate();
        }
        /// <summary>
        /// Attaches the specified resolve frame buffer to use in Blit.
        /// </summary>
        /// <param name="frameBuffer">The frame buffer.</param>
        /// <param name="ownsBuffer">if set to <c>true</c> [owns buffer].</param>
        public void AttachBuffer(GLFrameBuffer frameBuffer, bool ownsBuffer)
        {
            // The buffer is only stored here. ownsBuffer decides whether OnDispose later disposes
            // it.
            mFrameBuffer = frameBuffer;
            mOwnsBuffer = ownsBuffer;
        }
        /// <summary>
        /// Blits to the attached frame buffer.
        /// </summary>
        public void Blit()
        {
            // Uses the buffer stored by AttachBuffer, so AttachBuffer must be called first.
            Blit(mFrameBuffer);
        }
        /// <summary>
        /// Blits to the specified frame buffer.
        /// </summary>
        /// <param name="frameBuffer">The frame buffer.</param>
        public void Blit(IGLFrameBuffer frameBuffer)
        {
            // This buffer becomes the read source and the target becomes the draw destination.
            // Only color is copied, with the full source rectangle mapped onto the full target
            // rectangle; for example, 800x600 into 400x300 scales by half with nearest filtering.
            Activate(FramebufferTarget.ReadFramebuffer);
            frameBuffer.Activate(FramebufferTarget.DrawFramebuffer);

            var buffersInfo = GLFrameBuffersManager.ActiveFrameBuffersInfo;

            GL.BlitFramebuffer(0, 0, Size.Width, Size.Height, 0, 0, frameBuffer.Size.Width, frameBuffer.Size.Height,
                ClearBufferMask.ColorBufferBit, BlitFramebufferFilter.Nearest);

            // Activate with no target is called last, so this buffer ends up active instead of the
            // destination.
            Activate();
        }
        /// <summary>
        /// Blits to the specified frame buffer.
        /// </summary>
        /// <param name="frameBuffer">The frame buffer.</param>
        public void Blit(IGLFrameBuffer frameBuffer, DrawBufferMode drawBufferMode)
        {
            Activate(FramebufferTarget.ReadFramebuffer);
            frameBuffer.Activate(FramebufferTarget.DrawFramebuffer);
            // Selects which color buffer of the destination framebuffer receives the blit before
            // the copy runs.
            GL.DrawBuffer(drawBufferMode);

            GL.BlitFramebuffer(0, 0, Size.Width, Size.Height, 0, 0, frameBuffer.Size.Width, frameBuffer.Size.Height,
                ClearBufferMask.ColorBufferBit, BlitFramebufferFilter.Nearest);

            Activate();
        }

        /// <summary>
        /// Resolves into the attached buffer and activates it, so the ReadPixels call inside
        /// GLFrameBuffer.WriteTo reads single-sample pixels. It then reactivates this buffer.
        /// </summary>
        public override void WriteTo(ref WriteableBitmap image)
        {
            Blit();
            mFrameBuffer.Activate();
            mFrameBuffer.WriteTo(ref image);
            Activate();
        }
       
        protected override void OnDispose()
        {
            // The texture is always disposed, but the resolve buffer only when this object owns
            // it.
            mTexture.Dispose();
            if (mOwnsBuffer && mFrameBuffer != null)
            {
                mFrameBuffer.Dispose();
            }
        }

        /// <summary>
        /// The order matters: the texture must exist before SetRenderTarget attaches it, and
        /// AllocateBuffers binds the framebuffer and renderbuffer that the later GL calls act on.
        /// </summary>
        private void Initialize()
        {
            InitializeTexture();
            AllocateBuffers();
            SetRenderTarget();
            TryInitializeDepthBuffer();
        }
        private void InitializeTexture()
        {
            var texturePixelFormat = PixelInternalFormat.Rgba8;
            if (IsUsingsRGB)
            {
                GL.Enable(EnableCap.FramebufferSrgb);
                texturePixelFormat = (mOptions == GLFrameBufferOptions.sRGB) 
                    ? PixelInternalFormat.Srgb8 
                    : PixelInternalFormat.Srgb8Alpha8;
            }

            // The sample count passed here should match the depth renderbuffer's count, because
            // OpenGL requires matching sample counts for a framebuffer to be complete.
            mTexture = new GLMultisampleTexture2D(Size, SamplesCount, texturePixelFormat, true);
        }
        private void AllocateBuffers()
        {
            mFramebufferId = GL.GenFramebuffer();
            mDepthbufferId = GL.GenRenderbuffer();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mFramebufferId);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, mDepthbufferId);
        }
        /// <summary>
        /// The Ext path runs only when the core path throws. If the core path returns false, no
        /// retry is made and the exception below is thrown.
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
            }
            if (!success)
            {
                throw new Exception("Frame buffer initialization failed");
            }
        }
        /// <summary>
        /// Depth storage goes to whatever renderbuffer is bound, which relies on the binding made
        /// in AllocateBuffers. The call allocates SamplesCount samples at this buffer's size.
        /// </summary>
        private bool InitalizeDepthBuffer_WithoutGLExtensions()
        {
            GL.RenderbufferStorageMultisample(RenderbufferTarget.Renderbuffer, SamplesCount, RenderbufferStorage.DepthComponent24, Size.Width, Size.Height);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment,
                RenderbufferTarget.Renderbuffer, mDepthbufferId);

            return IsComplete();
        }
        private bool InitalizeDepthBuffer_WithGLExtentions()
        {
            GL.Ext.RenderbufferStorageMultisample(RenderbufferTarget.RenderbufferExt, SamplesCount, RenderbufferStorage.DepthComponent24, Size.Width, Size.Height);
            GL.Ext.BindRenderbuffer(RenderbufferTarget.RenderbufferExt, 0);

            GL.Ext.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment,
                RenderbufferTarget.RenderbufferExt, mDepthbufferId);

            return IsComplete();
        }

        /// <summary>
        /// Attaches level 0 of the multisample texture as color attachment 0 of the currently bound
        /// framebuffer, always with the core call.
        /// </summary>
        private void SetRenderTarget()
        {
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, mTexture.TextureTarget, mTexture.TextureID, 0);
        }
        
        /// <summary>
        /// Frees the framebuffer and renderbuffer through the base class. The null check covers
        /// failures that happen before the texture was created.
        /// </summary>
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
