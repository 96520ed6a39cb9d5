using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Common part of the frame buffers: the GL framebuffer and depth renderbuffer names, the sRGB
    /// options, activation and release. Derived buffers allocate them and attach their textures.
    /// </summary>
    public abstract class GLFrameBufferBase : IGLFrameBuffer
    {
        protected readonly GLFrameBufferOptions mOptions;
        protected int mFramebufferId;
        protected int mDepthbufferId;
        private bool mIsDisposed;

        public int ID { get { return mFramebufferId; } }

        public Size Size { get; protected set; }

        /// <summary>
        /// Either sRGB option makes the colour texture sRGB and GL_FRAMEBUFFER_SRGB on while the
        /// buffer is active.
        /// </summary>
        protected bool IsUsingsRGB
        {
            get { return (mOptions & (GLFrameBufferOptions.sRGB | GLFrameBufferOptions.sRGBA)) != 0; }
        }

        protected GLFrameBufferBase(GLFrameBufferOptions options)
        {
            mOptions = options;
        }

        public void Activate()
        {
            Activate(FramebufferTarget.Framebuffer);
        }

        public void Activate(FramebufferTarget framebufferTarget)
        {
            GL.BindFramebuffer(framebufferTarget, mFramebufferId);

            if (IsUsingsRGB)
            {
                GL.Enable(EnableCap.FramebufferSrgb);
            }
            else
            {
                GL.Disable(EnableCap.FramebufferSrgb);
            }
        }

        /// <summary>
        /// Binds the default framebuffer again.
        /// </summary>
        public void Deactivate()
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            if (IsUsingsRGB)
            {
                GL.Disable(EnableCap.FramebufferSrgb);
            }
        }

        public abstract void WriteTo(ref WriteableBitmap image);

        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;

            DeleteAllocatedBuffers();
            OnDispose();
        }

        /// <summary>
        /// Releases what the derived buffer owns besides the framebuffer and depth buffer.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        protected bool IsComplete()
        {
            return GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) == FramebufferErrorCode.FramebufferComplete;
        }

        /// <summary>
        /// Ids of 0 or below count as never allocated. A buffer still bound is unbound.
        /// </summary>
        protected void DeleteAllocatedBuffers()
        {
            var isBinding = GL.GetInteger(GetPName.FramebufferBinding) == mFramebufferId;

            if (mFramebufferId > 0)
            {
                GL.DeleteFramebuffer(mFramebufferId);
                mFramebufferId = -1;
            }

            if (mDepthbufferId > 0)
            {
                GL.DeleteRenderbuffer(mDepthbufferId);
                mDepthbufferId = -1;
            }

            if (isBinding)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            }
        }
    }
}
