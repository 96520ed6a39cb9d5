/*
 * Framebuffer option flags: sRGB and sRGBA use separate bits, and None clears both.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    [Flags]
    public enum GLFrameBufferOptions
    {
        None = 0,
        sRGB = 1,
        sRGBA = 2
    }
}
