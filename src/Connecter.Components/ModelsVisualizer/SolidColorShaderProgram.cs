using System;
using System.IO;
using Connecter.Components.Properties;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Shader program that renders with solid color
    /// </summary>
    internal class SolidColorShaderProgram : IDisposable
    {
        /// <summary>
        /// Opengl shader program
        /// </summary>
        private GLShaderProgram mShaderProgram;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidColorShaderProgram"/> class.
        /// </summary>
        public SolidColorShaderProgram()
        {
            try
            {
                // Shader sources come from embedded resource bytes. Both streams are closed once
                // FromStreams returns, so it must have read them fully.
                using (var vertexShaderStream = new MemoryStream(Resources.SolidColorVertexShader))
                {
                    using (var fragmentShaderStream = new MemoryStream(Resources.SolidColorFragmentShader))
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
            // These are the same uniform names the other two shader programs use for the camera.
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="color">The color.</param>
        public void SetColor(Color4 color)
        {
            // The uniform is a vec3, so only three components reach the shader. Alpha from Color4
            // has no effect on the drawn colour.
            mShaderProgram.SetVec3("color", color.ToVector3());
        }

        /// <summary>
        /// Sets the local to world matrix.
        /// </summary>
        /// <param name="localToWorldMatrix">The local to world matrix.</param>
        public void SetLocalToWorldMatrix(Matrix4 localToWorldMatrix)
        {
            // Set before each draw. The value stays in the program until the next call.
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
