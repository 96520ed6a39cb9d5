/*
 * Read-only camera data that a PBR renderer needs: viewport, eye position, projection matrix, and
 * world-to-camera matrix.
 */
using Sybelio.Graphics;
using OpenTK;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrCamera
    {
        Viewport Viewport { get; }

        Vector3 Position { get; }

        Matrix4 ProjectionMatrix { get; }

        Matrix4 WorldToCameraMatrix { get; }
    }
}
