/*
 * Bundles what is needed to render an HDR image into the six faces of a cube map: the source HDR
 * data, a fixed 512x512 face size, one projection and one view matrix per face. Every value is set
 * once in the constructor and is read-only afterwards.
 */
using System.Drawing;
using OpenTK;

namespace Connecter.Model.ModelsVisualizer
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

            // A 90-degree field of view with aspect 1 makes each face's frustum cover exactly one
            // face of the cube around the origin; depth runs from 0.1 to 10.
            ProjectionMatrix = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(90.0f), 1.0f, 0.1f, 10.0f);
            // Faces follow the OpenGL cube map order +X, -X, +Y, -Y, +Z, -Z, all looking out from
            // the origin.
            CubeMapViewMatrices = new[]
            {
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, -1f, 0f)),
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(-1f, 0f, 0f), new Vector3(0f, -1f, 0f)),
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 1f)),
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(0f, -1f, 0f), new Vector3(0f, 0f, -1f)),
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f), new Vector3(0f, -1f, 0f)),
                Matrix4.LookAt(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, -1f), new Vector3(0f, -1f, 0f))
            };

        }

    }
}
