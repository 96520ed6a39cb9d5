/*
 * Combines the same cubemap vertex shader resource used for the equirectangular conversion with
 * the irradiance convolution fragment shader. Its setters forward view and projection matrices and
 * an environment map integer to the base SetMat4 and SetInt.
 */
using Sybelio.OpenGL.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLIrradianceConvolutionShaderProgram : GLShaderProgram
    {
        public static GLIrradianceConvolutionShaderProgram Create()
        {
            return new GLIrradianceConvolutionShaderProgram
                (
                GLShader.FromBytes(Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLIrradianceConvolutionFragmentShader, ShaderType.FragmentShader)
                );
        }

        /// <summary>
        /// Private, so Create, loading both stages from resources, is the only way to build one.
        /// </summary>
        private GLIrradianceConvolutionShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader)
        {
        }

        public void SetViewMatrix(Matrix4 m)
        {
            this.SetMat4("view", m);
        }

        public void SetProjectionMatrix(Matrix4 m)
        {
            this.SetMat4("projection", m);
        }

        /// <summary>
        /// The integer goes unchanged to the environmentMap uniform.
        /// </summary>
        public void SetEnvironmentMapPosition(int position)
        {
            this.SetInt("environmentMap", position);
        }
    }
}
