/*
 * Owns a Phong shader program and a solid-color shader program and draws a vertex buffer with one
 * of them. Each render method activates its program, pushes the uniforms, renders the buffer and
 * deactivates, so a program is active only for that call. The Phong path also takes a material,
 * the scene's active light and a flat-shading flag, while the solid-color path needs only a color,
 * the camera and the model matrix. Both programs are created in the constructor, and both are
 * released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio;
using Sybelio.OpenGL;
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    class ShaderProgramsManager : IDisposable
    {
        public PhongShaderProgram SmoothShaderProgram
        {
            get;
            private set;
        }

        public SolidColorShaderProgram SolidColorShaderProgram
        {
            get;
            private set;
        }

        public IEnumerable<GLMaterialTextureSlotType> SupportedTextureSlots
        {
            get
            {
                return SmoothShaderProgram.SupportedTextureSlots;
            }
        }

        public ShaderProgramsManager()
        {
            SmoothShaderProgram = new PhongShaderProgram();
            SolidColorShaderProgram = new SolidColorShaderProgram();
        }

        public void RenderWithPhongShader(SceneContext sceneContext, IGLVertexBuffer vertexBuffer, IMaterial material, Matrix4 localToWorldMatrix, bool useFlatShading, bool hasTexCoords)
        {
            // The material must be a GLMaterial, or this cast throws InvalidCastException.
            var glMaterial = (GLMaterial)material;
            //Some materials (like basic from assimp) has opacity 
            var hasOpacity = AdditionalGLMaterialParamters.HasOpacityLessThanOne(glMaterial);
            // Alpha-to-coverage is enabled only for materials whose opacity is below one, and it
            // is switched off again after the draw so later draws are unaffected.
            if(hasOpacity)
                GL.Enable(EnableCap.SampleAlphaToCoverage);
            SmoothShaderProgram.Activate();
            // Uniforms are pushed after Activate and before Render, so each draw uses this call's
            // material, light, camera and matrix.
            UpdateSmoothShader(sceneContext, glMaterial, localToWorldMatrix, useFlatShading, hasTexCoords);
            vertexBuffer.Render();
            SmoothShaderProgram.Deactivate();
            if (hasOpacity)
                GL.Disable(EnableCap.SampleAlphaToCoverage);
        }

        public void RenderWithSolidColorShader(SceneContext sceneContext, IGLVertexBuffer vertexBuffer, Color4 color, Matrix4 localToWorldMatrix)
        {
            SolidColorShaderProgram.Activate();
            UpdateSolidColorShader(sceneContext, color, localToWorldMatrix);
            vertexBuffer.Render();
            SolidColorShaderProgram.Deactivate();
        }

        void UpdateSmoothShader(SceneContext sceneContext, GLMaterial material, Matrix4 localToWorldMatrix, bool useFlatShading, bool hasTexCoords)
        {
            SmoothShaderProgram.SetUseFlatShading(useFlatShading);
            SmoothShaderProgram.SetMaterial(material, hasTexCoords, false);
            // Light and camera come from the scene context at draw time, not from state cached in
            // this manager.
            SmoothShaderProgram.SetLight(sceneContext.ActiveLight);
            SmoothShaderProgram.SetCamera(sceneContext.ActiveCamera);
            SmoothShaderProgram.SetModelToWorldMatrix(localToWorldMatrix);
        }

        void UpdateSolidColorShader(SceneContext sceneContext, Color4 color, Matrix4 localToWorldMatrix)
        {
            // No light is set on this path, only the color, the camera and the model matrix.
            SolidColorShaderProgram.SetColor(color);
            SolidColorShaderProgram.SetCamera(sceneContext.ActiveCamera);
            SolidColorShaderProgram.SetLocalToWorldMatrix(localToWorldMatrix);
        }

        public void Dispose()
        {
            SmoothShaderProgram.Dispose();
            SolidColorShaderProgram.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
