/*
 * A plain settable holder for a camera's viewport, position, projection matrix and world-to-camera
 * matrix.
 */
using Sybelio.Graphics;
using OpenTK;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrCamera : IGLPbrCamera
    {
        public Viewport Viewport { get; set; }
        public Vector3 Position { get; set; }
        public Matrix4 ProjectionMatrix { get; set; }
        public Matrix4 WorldToCameraMatrix { get; set; }
    }
}
