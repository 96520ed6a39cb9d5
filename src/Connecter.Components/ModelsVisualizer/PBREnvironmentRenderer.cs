/*
 * Draws an environment cube map as a background. A cube sized from the scene sphere's radius is
 * rendered with a dedicated cube-map shader, using the scene camera combined with a rotation
 * supplied by the caller. Render restores the face-culling state it changes.
 */
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBREnvironmentRenderer : IDisposable
    {
        private PBRScene mScene;
        private GLCube mEnvironmentCube;
        private GLTextureCubeMap mEnvironmentTexture;
        private GLCubeMapEnvironmentShaderProgram mEnvironmentShaderProgram;

        public PBREnvironmentRenderer(PBRScene scene, GLTextureCubeMap environmentTexture)
        {
            this.mScene = scene;
            this.mEnvironmentCube = GLCube.WithVertexBuffer(scene.Sphere.Radius, 0, 1, 2);
            this.mEnvironmentTexture = environmentTexture;
            this.mEnvironmentShaderProgram = GLCubeMapEnvironmentShaderProgram.Create();

        }

        public void Render(Matrix4 environmentRotation)
        {
            // The culling state is read first so it can be restored after drawing. Disabling
            // culling draws the cube's faces whichever way they wind as seen from inside.
            bool isBackFaceCulling = GL.GetBoolean(GetPName.CullFace);
            if (isBackFaceCulling)
                GL.Disable(EnableCap.CullFace);

            this.mEnvironmentShaderProgram.Activate();

            // Unit 10 lies above units 0 to 9, which the PBR program uses.
            this.mEnvironmentTexture.Activate(TextureUnit.Texture10);
            this.mEnvironmentShaderProgram.SetEnvironmentMapPosition(10);

            var camera = mScene.Camera;
            // Widens the camera's field of view by 45°, about 0.785 rad, so a 60° camera gives a
            // 105° view. OpenTK rejects a total above π, so the camera's own angle must stay below
            // 135°.
            this.mEnvironmentShaderProgram.SetProjectionMatrix(Matrix4.CreatePerspectiveFieldOfView(
              camera.FieldOfview + MathHelper.DegreesToRadians(45f),
              camera.AspectRatio,
              camera.ClipPlaneNear,
              camera.ClipPlaneFar));

            this.mEnvironmentShaderProgram.SetViewMatrix(environmentRotation * this.mScene.Camera.WorldToCameraMatrix);

            this.mEnvironmentCube.VertexBuffer.Render();

            if (isBackFaceCulling)
                GL.Enable(EnableCap.CullFace);
        }


        /// <summary>
        /// The environment texture came from the caller and is not disposed here. Fields are set to
        /// null so that a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.mEnvironmentCube != null)
            {
                this.mEnvironmentCube.Dispose();
                this.mEnvironmentCube = null;
            }

            if (this.mEnvironmentShaderProgram != null)
            {
                this.mEnvironmentShaderProgram.Dispose();
                this.mEnvironmentShaderProgram = null;
            }
        }
    }
}
