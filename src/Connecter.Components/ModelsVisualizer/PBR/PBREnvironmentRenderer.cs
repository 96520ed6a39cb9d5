/*
 * Draws a cube-map environment as a backdrop by rendering a cube, sized by the constructor
 * argument, with a dedicated environment shader and the supplied cube-map texture. Render
 * temporarily turns off face culling and restores it afterwards. Dispose releases the cube and
 * shader but not the texture, which stays with whoever passed it in.
 */
using System;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBREnvironmentRenderer : IDisposable
    {
        private ICamera mCamera;

        private GLCube mEnvironmentCube;
        private GLTextureCubeMap mEnvironmentTexture;
        private GLCubeMapEnvironmentShaderProgram mEnvironmentShaderProgram;

        public PBREnvironmentRenderer(ICamera camera, float environmentSize, GLTextureCubeMap environmentTexture)
        {
            mCamera = camera;
            mEnvironmentCube = GLCube.WithVertexBuffer(environmentSize, 0, 1, 2);
            mEnvironmentTexture = environmentTexture;

            mEnvironmentShaderProgram = GLCubeMapEnvironmentShaderProgram.Create();
        }

        public void Render(Matrix4 environmentRotation)
        {
            // The culling state is read first so it is re-enabled only if it was on. While culling
            // is off, every cube face is drawn whichever way it faces.
            var isCullFaceEnabled = GL.GetBoolean(GetPName.CullFace);
            if (isCullFaceEnabled)
                GL.Disable(EnableCap.CullFace);

            mEnvironmentShaderProgram.Activate();
            // The texture is bound to unit 10 and the shader is told to sample unit 10, so these
            // two numbers must change together.
            mEnvironmentTexture.Activate(TextureUnit.Texture10);

            mEnvironmentShaderProgram.SetEnvironmentMapPosition(10);

            // FieldOfview holds the half-angle in radians, so it is doubled. The backdrop's field of
            // view is widened by 45 degrees, e.g. a 45° camera gives a 90° backdrop projection.
            mEnvironmentShaderProgram.SetProjectionMatrix(Matrix4.CreatePerspectiveFieldOfView(mCamera.FieldOfview * 2f + MathHelper.DegreesToRadians(45.0f), mCamera.AspectRatio, mCamera.ClipPlaneNear, mCamera.ClipPlaneFar));
            // In OpenTK's row-vector order, the environment rotation is applied before the
            // camera's world-to-camera transform.
            mEnvironmentShaderProgram.SetViewMatrix(environmentRotation * mCamera.WorldToCameraMatrix);

            mEnvironmentCube.VertexBuffer.Render();

            if (isCullFaceEnabled)
                GL.Enable(EnableCap.CullFace);
        }

        public void Dispose()
        {
            if (mEnvironmentCube != null)
            {
                mEnvironmentCube.Dispose();
                mEnvironmentCube = null;
            }

            if (mEnvironmentShaderProgram != null)
            {
                mEnvironmentShaderProgram.Dispose();
                mEnvironmentShaderProgram = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
