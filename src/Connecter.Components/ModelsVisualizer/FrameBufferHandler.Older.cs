/*
 * Sets up off-screen rendering. The constructor creates a hidden GLControl as its own GL context,
 * makes it current, and builds either an 8-sample multisample frame buffer or a plain frame buffer
 * of the given size in that context. Callers Activate it before drawing, copy the pixels out with
 * WriteTo, and can switch back to the default buffers. If creation throws, whatever exists is
 * released before the exception is rethrown.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
	internal class FrameBufferHandler : IDisposable
	{
		private const int SamplesCount = 8;

		private readonly GLControl mGlContext;
		private readonly IGLFrameBuffer mFrameBuffer;
		private bool mIsDisposed;

		public Size Size { get; private set; }

		public FrameBufferHandler(Size size, bool useMultisampling, GLFrameBufferOptions frameBufferOptions)
		{
			Size = size;
			// Colour depth follows the default display; 32-bit depth buffer, no stencil, no
			// samples on the context itself, no accumulation buffer, single buffering, no stereo.
			mGlContext = new GLControl(new GraphicsMode((ColorFormat) DisplayDevice.Default.BitsPerPixel, 32, 0, 0, ColorFormat.Empty, 1, false));
			mGlContext.MakeCurrent();
			try
			{
				if (useMultisampling)
				{
					GLMultisampleFrameBuffer multisampleFrameBuffer = new GLMultisampleFrameBuffer(Size, SamplesCount, frameBufferOptions);
					mFrameBuffer = multisampleFrameBuffer;
					multisampleFrameBuffer.AttachBuffer();
				}
				else
				{
					mFrameBuffer = new GLFrameBuffer(Size, frameBufferOptions);
				}
			}
			catch (Exception)
			{
				ReleaseResources();
				throw;
			}
		}

		public void Activate()
		{
			// OpenGL binding state belongs to the current context, so the context is made current
			// before the frame buffer is bound.
			mGlContext.MakeCurrent();
			mFrameBuffer.Activate();
		}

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
			// Makes repeated Dispose calls no-ops.
			if (mIsDisposed)
			{
				return;
			}
			mIsDisposed = true;
			ReleaseResources();
		}

		private void ReleaseResources()
		{
			if (mGlContext != null)
			{
				mGlContext.MakeCurrent();
				mGlContext.Dispose();
			}
			if (mFrameBuffer != null)
			{
				mFrameBuffer.Dispose();
			}
		}
	}
}
