using System;
using System.IO;
using Connecter.Components.Properties;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Shader program that renders with a single texture
    /// </summary>
    internal class SingleTextureShaderProgram : IDisposable
    {
        /// <summary>
        /// Opengl shader program
        /// </summary>
        private GLShaderProgram mShaderProgram;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleTextureShaderProgram"/> class.
        /// </summary>
        public SingleTextureShaderProgram()
        {
            try
            {
                // Shader sources come from embedded resource bytes. Both streams are closed once
                // FromStreams returns, so it must have read them fully.
                using (var vertexShaderStream = new MemoryStream(Resources.SingleTextureVertexShader))
                {
                    using (var fragmentShaderStream = new MemoryStream(Resources.SingleTextureFragmentShader))
                    {
                        mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public void SetCamera(ICamera camera)
        {
            // Projection and view are set per camera. modelToWorldMatrix is set separately for
            // each drawn object.
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="texture">The texture.</param>
        public void SetTexture(GlTexture2D texture)
        {
            // The unit activated here and the value given to the tex sampler must stay equal.
            // Changing one without the other samples the wrong unit.
            texture.Activate(TextureUnit.Texture0);
            mShaderProgram.SetInt("tex", 0);
        }

        /// <summary>
        /// Sets the local to world matrix.
        /// </summary>
        /// <param name="localToWorldMatrix">The local to world matrix.</param>
        public void SetLocalToWorldMatrix(Matrix4 localToWorldMatrix)
        {
            // Uniform names must match those declared in the single-texture shader resources.
            mShaderProgram.SetMat4("modelToWorldMatrix", localToWorldMatrix);
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void Activate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            mShaderProgram.Dispose();
        }
    }
}
