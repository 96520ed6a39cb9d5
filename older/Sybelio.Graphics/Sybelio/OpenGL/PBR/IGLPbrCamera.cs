/*
 * Camera data a PBR renderer reads: eye position, projection matrix and world-to-camera matrix.
 */
using OpenTK;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrCamera
    {
        Vector3 Position { get; }
        OpenTK.Matrix4 ProjectionMatrix { get; }
        OpenTK.Matrix4 WorldToCameraMatrix { get; }
    }
}
