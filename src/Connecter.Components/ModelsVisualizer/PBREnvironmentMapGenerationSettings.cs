/*
 * Holds fixed inputs for rendering an HDR environment into the six faces of a cube map, each face
 * drawn at 512 by 512.
 */
using System.Drawing;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{

    internal class PBREnvironmentMapGenerationSettings
    {
        public readonly HDRData HDRData;
        public readonly Size ViewportSize = new Size(512, 512);

        public readonly Matrix4 ProjectionMatrix;
        public readonly Matrix4[] CubeMapViewMatrices;

        public PBREnvironmentMapGenerationSettings(HDRData hdrData)
        {
            HDRData = hdrData;

            // A 90 degree field of view with aspect 1 makes each frustum cover exactly one cube
            // face, so the six views together cover every direction.
            ProjectionMatrix = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(90), 1, 0.1f, 10);

            // The order is +X, −X, +Y, −Y, +Z, −Z, matching OpenGL's cube-map face targets, and
            // the up vectors follow that convention for each face.
            CubeMapViewMatrices = new[]
            {
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, -1, 0)),
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, -1, 0)),
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1)),
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0, -1, 0), new Vector3(0, 0, -1)),
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, -1, 0)),
                Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0, 0, -1), new Vector3(0, -1, 0))
            };
        }
    }
}
