/*
 * Wraps an OpenGL shader program, built from embedded vertex and fragment shader sources, that
 * draws geometry with one texture. The camera and model matrices go into named matrix uniforms,
 * and the texture is bound to a fixed texture unit. Through ICommonShaderProgram it accepts
 * material and texture-coordinate calls but does nothing with them, so a renderer using it through
 * that interface sends no per-material settings.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.IO;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GltfSingleTextureShaderProgram : ISingleTextureShader, ICommonShaderProgram, IDisposable
    {
        GLShaderProgram mShaderProgram;

        public GltfSingleTextureShaderProgram()
        {
            try
            {
                // The resource byte arrays are wrapped in memory streams only for the build call,
                // and both streams are disposed once the program is created.
                using (var vertexShaderStream = new MemoryStream(Properties.Resources.GltfSingleTextureVertexShader))
                using (var fragmentShaderStream = new MemoryStream(Properties.Resources.GltfSingleTextureFragmentShader))
                {
                    mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Activate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        public void SetCamera(ICamera camera)
        {
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);

            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        public void SetTexture(GlTexture2D texture)
        {
            // Unit 15 and the sampler value 15 must stay equal, because the sampler uniform holds
            // the unit index; changing one without the other samples the wrong unit.
            texture.Activate(TextureUnit.Texture15);
            mShaderProgram.SetInt("tex", 15);
        }

        public void SetModelToWorldMatrix(Matrix4 modelToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorldMatrix", modelToWorldMatrix);
        }

        void ICommonShaderProgram.SetHasTexCoords(bool hasTexCoords)
        {            
        }

        void ICommonShaderProgram.SetMaterial(IMaterial material)
        {
        }
        
        public void Dispose()
        {
            mShaderProgram.Dispose();
        }
    }
}
