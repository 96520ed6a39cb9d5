using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using OpenTK;
using OpenTK.Graphics;
using Sybelio.OpenGL;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// An off-screen frame buffer together with the GL context it lives in; the context belongs
    /// to a hidden window.
    /// </summary>
    internal class FrameBufferHandler : IDisposable
    {
        private readonly NativeWindow mWindow;
        private readonly GraphicsContext mGlContext;
        private readonly GLFrameBuffer mFrameBuffer;
        private bool mIsDisposed;

        public Size Size { get; private set; }

        public FrameBufferHandler(Size size)
        {
            Size = size;
            try
            {
                // 32-bit depth, no stencil, no context samples, single buffered.
                var mode = new GraphicsMode(DisplayDevice.Default.BitsPerPixel, 32, 0, 0, 0, 1, false);
                mWindow = new NativeWindow(size.Width, size.Height, string.Empty, GameWindowFlags.Default, mode, DisplayDevice.Default) { Visible = false };
                mGlContext = new GraphicsContext(mode, mWindow.WindowInfo);
                // The frame buffer objects belong to the context current when they are made.
                mGlContext.MakeCurrent(mWindow.WindowInfo);
                mGlContext.LoadAll();
                mFrameBuffer = new GLFrameBuffer(size);
            }
            catch (Exception)
            {
                ReleaseResources();
                throw;
            }
        }

        public void Activate()
        {
            mGlContext.MakeCurrent(mWindow.WindowInfo);
            mFrameBuffer.Activate();
        }

        public void WriteTo(ref WriteableBitmap frame)
        {
            mFrameBuffer.WriteTo(ref frame);
        }

        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }
            mIsDisposed = true;
            ReleaseResources();
        }

        private void ReleaseResources()
        {
            if (mFrameBuffer != null)
            {
                mFrameBuffer.Dispose();
            }
            if (mGlContext != null)
            {
                mGlContext.Dispose();
            }
            if (mWindow != null)
            {
                mWindow.Dispose();
            }
        }
    }
}
