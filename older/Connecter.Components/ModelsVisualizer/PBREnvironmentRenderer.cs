/*
 * Draws the scene backdrop: a cube sized to the scene sphere's radius, textured with a cube map
 * and drawn with its own environment shader program. Render reads the scene camera on every call,
 * so the backdrop follows camera changes without rebuilding anything. Dispose frees the cube and
 * the shader program but leaves the passed-in texture to whoever supplied it.
 */
using Connecter.Model;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.PBR.Lights;
using Sybelio.OpenGL.Shapes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;

namespace Connecter.Model.ModelsVisualizer
{
    internal class PBREnvironmentRenderer : IDisposable
    {
        private PBRScene mScene;
        private GLCube mEnvironmentCube;
        private GLTextureCubeMap mEnvironmentTexture;
        private GLCubeMapEnvironmentShaderProgram mEnvironmentShaderProgram;

        public PBREnvironmentRenderer(PBRScene scene, GLTextureCubeMap environmentTexture)
        {
            mScene = scene;
            mEnvironmentCube = new GLCube(scene.Sphere.Radius);
            mEnvironmentTexture = environmentTexture;
            mEnvironmentShaderProgram = GLCubeMapEnvironmentShaderProgram.Create();
        }

        public void Render(Matrix4 environmentRotation)
        {

          // The current culling state is recorded so the end of Render restores it rather than
          // forcing culling on or off.
          bool isCullFaceEnabled = GL.GetBoolean(GetPName.CullFace);
          if (isCullFaceEnabled)
          {
              GL.Disable(EnableCap.CullFace);
          }

            mEnvironmentShaderProgram.Activate();
            // Unit 10 sits above the 0 to 9 range used by GLPbrShaderProgram, so the backdrop does
            // not displace material or lighting textures.
            mEnvironmentTexture.Activate(TextureUnit.Texture10);
            mEnvironmentShaderProgram.SetEnvironmentMapPosition(10);

            var camera = mScene.Camera;
            // FieldOfview holds the half-angle, so it is doubled. The field of view is widened by
            // 45 degrees over the scene camera; for a 45-degree camera the backdrop uses 90 degrees.
            mEnvironmentShaderProgram.SetProjectionMatrix(Matrix4.CreatePerspectiveFieldOfView(camera.FieldOfview * 2f + MathHelper.DegreesToRadians(45f), camera.AspectRatio, camera.ClipPlaneNear, camera.ClipPlaneFar));
            // In OpenTK's row-vector convention the left factor applies first, so the environment
            // is rotated in world space before the camera view transform.
            mEnvironmentShaderProgram.SetViewMatrix(environmentRotation * mScene.Camera.WorldToCameraMatrix);

            mEnvironmentCube.Render();

            if (isCullFaceEnabled)
            {
                GL.Enable(EnableCap.CullFace);
            }
        }

        public void Dispose()
         {
             mEnvironmentCube?.Dispose();
             mEnvironmentCube = null;
             mEnvironmentShaderProgram?.Dispose();
             mEnvironmentShaderProgram = null;
         }
    }
}
