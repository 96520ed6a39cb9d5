/*
 * Creates a program from the shared cube-map vertex shader and a prefiltered-map fragment shader,
 * both read from embedded resources. Along with the view, projection and environment-map uniforms
 * it sets a roughness value, which the base SetFloat writes unchanged.
 */
using Sybelio.Graphics.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLPrefilteredMapShaderProgram : GLShaderProgram
    {
        public static GLPrefilteredMapShaderProgram Create()
        {
            // The constructor is private, so every instance is built through this method.
            return new GLPrefilteredMapShaderProgram(
                GLShader.FromBytes(Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLPrefilteredMapFragmentShader, ShaderType.FragmentShader));
        }

        private GLPrefilteredMapShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader) { }

        public void SetViewMatrix(Matrix4 m)
        {
            SetMat4("view", m);
        }

        public void SetProjectionMatrix(Matrix4 m)
        {
            SetMat4("projection", m);
        }

        /// <summary>
        /// The int selects a texture unit, such as 0 for TextureUnit.Texture0.
        /// </summary>
        public void SetEnvironmentMapPosition(int position)
        {
            SetInt("environmentMap", position);
        }

        /// <summary>
        /// The float is passed unchanged to the "roughness" uniform, with no clamping here.
        /// </summary>
        public void SetRoughness(float roughness)
        {
            SetFloat("roughness", roughness);
        }
    }
}
