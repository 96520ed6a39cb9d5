/*
 * Owns one Phong program and one solid-color program, which are created together in the
 * constructor and disposed together. Each render call activates its program and loads the
 * transform, the camera from the SceneContext, and a material or color from the arguments. It then
 * draws the vertex buffer and deactivates the program, so no program stays active between calls.
 */
using System;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    internal class ShaderProgramsManager : IDisposable
    {
        public PhongShaderProgram SmoothShaderProgram { get; private set; }

        public SolidColorShaderProgram SolidColorShaderProgram { get; private set; }

        public ShaderProgramsManager()
        {
            SmoothShaderProgram = new PhongShaderProgram();
            SolidColorShaderProgram = new SolidColorShaderProgram();
        }

        public void RenderWithPhongShader(SceneContext sceneContext, IGLVertexBuffer vertexBuffer,
            GLMaterial material, Matrix4 localToWorldMatrix, bool useFlatShading)
        {
            SmoothShaderProgram.Activate();

            // Values are set after activation and before drawing, so the draw uses this call's
            // values.
            UpdateSmoothShader(sceneContext, material, localToWorldMatrix, useFlatShading);

            vertexBuffer.Render();

            SmoothShaderProgram.Deactivate();
        }

        public void RenderWithSolidColorShader(SceneContext sceneContext, IGLVertexBuffer vertexBuffer,
            Color4 color, Matrix4 localToWorldMatrix)
        {
            SolidColorShaderProgram.Activate();

            UpdateSolidColorShader(sceneContext, color, localToWorldMatrix);

            vertexBuffer.Render();

            SolidColorShaderProgram.Deactivate();
        }

        public void Dispose()
        {
            SmoothShaderProgram.Dispose();
            SolidColorShaderProgram.Dispose();
        }

        private void UpdateSmoothShader(SceneContext sceneContext, GLMaterial material,
            Matrix4 localToWorldMatrix, bool useFlatShading)
        {
            SmoothShaderProgram.SetUseFlatShading(useFlatShading);
            SmoothShaderProgram.SetMaterial(material);
            // Light and camera come from the SceneContext's active ones, so changing them there
            // affects the next draw.
            SmoothShaderProgram.SetLight(sceneContext.ActiveLight);
            SmoothShaderProgram.SetCamera(sceneContext.ActiveCamera);
            SmoothShaderProgram.SetLocalToWorldMatrix(localToWorldMatrix);
        }

        private void UpdateSolidColorShader(SceneContext sceneContext, Color4 color,
            Matrix4 localToWorldMatrix)
        {
            // Unlike the Phong path, no light or material is sent, only the color, camera and
            // transform.
            SolidColorShaderProgram.SetColor(color);
            SolidColorShaderProgram.SetCamera(sceneContext.ActiveCamera);
            SolidColorShaderProgram.SetLocalToWorldMatrix(localToWorldMatrix);
        }
    }
}
