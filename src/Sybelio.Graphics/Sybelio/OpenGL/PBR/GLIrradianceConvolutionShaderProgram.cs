/*
 * Pairs the same cube-map vertex shader as the other programs with an irradiance fragment shader,
 * both loaded from embedded resource bytes. Callers then set the view and projection matrices and
 * the environment-map sampler through the uniform setters.
 */
using Sybelio.Graphics.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLIrradianceConvolutionShaderProgram : GLShaderProgram
    {
        public static GLIrradianceConvolutionShaderProgram Create()
        {
            // Instances come only from here, because the constructor is private.
            return new GLIrradianceConvolutionShaderProgram(
                GLShader.FromBytes(Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLIrradianceConvolutionFragmentShader, ShaderType.FragmentShader));
        }

        private GLIrradianceConvolutionShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader) { }
        
        public void SetViewMatrix(Matrix4 m)
        {
            SetMat4("view", m);
        }

        public void SetProjectionMatrix(Matrix4 m)
        {
            SetMat4("projection", m);
        }

        /// <summary>
        /// Takes a texture unit index, not a texture handle.
        /// </summary>
        public void SetEnvironmentMapPosition(int position)
        {
            SetInt("environmentMap", position);
        }
    }
}
