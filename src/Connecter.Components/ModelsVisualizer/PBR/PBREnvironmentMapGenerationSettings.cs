/*
 * Precomputes the values needed to render an HDR environment into a cube map. It fixes square
 * viewport and prefilter sizes, a square irradiance size that defaults to 32, and one projection
 * matrix. It also builds six view matrices looking out from the origin, one per cube face.
 */
using OpenTK;
using System.Drawing;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBREnvironmentMapGenerationSettings
    {
        public HDRData HDRData { get; private set; }
        public Size ViewportSize { get; private set; }
        public Size IrradianceMapSize { get; private set; }
        public Size PrefilterMapSize { get; private set; }
        public Matrix4 ProjectionMatrix { get; private set; }
        public Matrix4[] CubeMapViewMatrices { get; private set; }

        public PBREnvironmentMapGenerationSettings(HDRData hdrData, int viewportSize, int irradianceMapSize = 32)
        {
            this.HDRData = hdrData;
            this.ViewportSize = new Size(viewportSize, viewportSize);
            // The prefilter map matches the viewport, so a viewport of 512 gives 512 x 512.
            PrefilterMapSize = ViewportSize;
            this.IrradianceMapSize = new Size(irradianceMapSize, irradianceMapSize);
            // A 90-degree field of view with aspect 1 makes each frustum cover exactly one face of
            // the cube.
            this.ProjectionMatrix = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(90f), 1.0f, 0.1f, 10.0f);

            // The faces come in the order +X, -X, +Y, -Y, +Z, -Z, the OpenGL cube map face order.
            // The up vectors are -Y for the side faces and +Z or -Z for the top and bottom,
            // following the cube map orientation convention.
            this.CubeMapViewMatrices = new Matrix4[]
                {
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(1.0f, 0.0f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f)),
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(-1.0f, 0.0f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f)),
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 0.0f, 1.0f)),
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0.0f, -1.0f, 0.0f), new Vector3(0.0f, 0.0f, -1.0f)),
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0.0f, 0.0f, 1.0f), new Vector3(0.0f, -1.0f, 0.0f)),
                    Matrix4.LookAt(new Vector3(0, 0, 0), new Vector3(0.0f, 0.0f, -1.0f), new Vector3(0.0f, -1.0f, 0.0f))
                };
        }
    }
}
