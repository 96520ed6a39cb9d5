/*
 * Holds a camera's position, projection matrix and world-to-camera matrix as freely settable
 * values, with no validation or derived math.
 */
using OpenTK;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrCamera : IGLPbrCamera
    {
        #region IGLPbrCamera implementation

        public Vector3 Position { get; set; }
        public Matrix4 ProjectionMatrix { get; set; }
        public Matrix4 WorldToCameraMatrix { get; set; }

        #endregion
    }
}
