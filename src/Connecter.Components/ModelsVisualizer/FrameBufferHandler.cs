using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// A handler for uscing and managing a frame buffer, including a GL context for it to use.
    /// </summary>
    internal class FrameBufferHandler : IDisposable
    {
        #region Private members

        /// <summary>
        /// Samples per pixel, used only when multisampling is requested.
        /// </summary>
        private const int SamplesCount = 8;
        private readonly GLControl mGlContext;
        private readonly IGLFrameBuffer mFrameBuffer;
        private bool mIsDisposed;

        #endregion

        #region Internal properties

        /// <summary>Gets the size.</summary>
        public Size Size { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameBufferHandler"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="useMultisampling">if set to <c>true</c>, use multisampling.</param>
        /// <param name="frameBufferOptions">The frame buffer options.</param>
        public FrameBufferHandler(Size size, bool useMultisampling, GLFrameBufferOptions frameBufferOptions)
        {
            Size = size;
            // The parameters are default display colour depth, 32-bit depth buffer, no stencil, no
            // context-level samples, no accumulation, single buffer, and no stereo. Antialiasing
            // comes from the multisample frame buffer instead.
            mGlContext = new GLControl(new GraphicsMode(DisplayDevice.Default.BitsPerPixel, 32, 0, 0, 0, 1, false));
            // The context must be current before GL frame buffer objects are created, since they
            // belong to the current context.
            mGlContext.MakeCurrent();
            try {
                if (useMultisampling) {
                    var multisampleFrameBuffer = new GLMultisampleFrameBuffer(Size, SamplesCount, frameBufferOptions);
                    // Assigned before AttachBuffer so that, if attaching throws, ReleaseResources
                    // still disposes the buffer.
                    mFrameBuffer = multisampleFrameBuffer;
                    multisampleFrameBuffer.AttachBuffer();
                }
                else {
                    mFrameBuffer = new GLFrameBuffer(Size, frameBufferOptions);
                }
            }
            catch (Exception) {
                // A throwing constructor hands no object to the caller, so the context and any
                // buffer are freed here before rethrowing.
                ReleaseResources();
                throw;
            }
        }

        #region Internal methods

        /// <summary>Makes the GL context current and activates the frame buffer.</summary>
        public void Activate()
        {
            // The context is made current first because the bind applies to whichever context is
            // current.
            mGlContext.MakeCurrent();
            mFrameBuffer.Activate();
        }

        /// <summary>
        /// Unbinds the frame buffers and restores the render buffers and default buffer (screen).
        /// </summary>
        public void ActivateDefaultBuffers()
        {
            GLFrameBuffersManager.RestoreDefaultBuffers();
        }

        public void WriteTo(ref WriteableBitmap frame)
        {
            mFrameBuffer.WriteTo(ref frame);
        }

        public void Dispose()
        {
            // Repeated calls do nothing.
            if (mIsDisposed) {
                return;
            }

            ReleaseResources();

            mIsDisposed = true;

            GC.SuppressFinalize(this);
        }

        private void ReleaseResources()
        {
            if (mGlContext != null) {
                mGlContext.MakeCurrent();
            }
            if (mFrameBuffer != null) {
                mFrameBuffer.Dispose();
            }
            if (mGlContext != null) {
                mGlContext.Dispose();
            }
        }

        #endregion
    }
}
