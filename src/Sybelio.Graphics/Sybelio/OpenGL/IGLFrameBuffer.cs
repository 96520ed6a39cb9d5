/*
 * Declares framebuffer option flags and a disposable OpenGL framebuffer contract. It exposes the
 * buffer's ID and size, binds it through Activate with an optional target, and copies its contents
 * into a WPF WriteableBitmap.
 */
using Sybelio.OpenGL;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace Sybelio.OpenGL
{
    [Flags]
    public enum GLFrameBufferOptions
    {
        None         = 0,
        sRGB         = 1 << 0,
        sRGBA        = 1 << 1,
    }

    public interface IGLFrameBuffer : IDisposable
    {
        int ID { get; }

        Size Size { get; }

        void Activate();
        void Activate(FramebufferTarget framebufferTarget);

        void WriteTo(ref WriteableBitmap image);
    }
}
