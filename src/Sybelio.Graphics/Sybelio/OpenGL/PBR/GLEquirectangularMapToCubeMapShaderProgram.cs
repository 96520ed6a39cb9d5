/*
 * Builds a shader program from the shared cube-map vertex shader and an equirectangular fragment
 * shader, both read from embedded resource bytes, and sets its view, projection and sampler
 * uniforms by name.
 */
using Sybelio.Graphics.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLEquirectangularMapToCubeMapShaderProgram : GLShaderProgram
    {
        public static GLEquirectangularMapToCubeMapShaderProgram Create()
        {
            // The constructor is private, so this factory is the only way to get an instance from
            // outside the class.
            return new GLEquirectangularMapToCubeMapShaderProgram(
                GLShader.FromBytes(Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLEquirectangularToCubemapFragmentShader, ShaderType.FragmentShader));
        }

        private GLEquirectangularMapToCubeMapShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader) { }


        public void SetViewMatrix(Matrix4 m)
        {
            SetMat4("view", m);
        }

        public void SetProjectionMatrix(Matrix4 m)
        {
            SetMat4("projection", m);
        }

        /// <summary>
        /// For a sampler uniform the int is a texture unit index: 0 reads whatever texture is bound
        /// to TextureUnit.Texture0.
        /// </summary>
        public void SetEquirectangularMapPosition(int position)
        {
            SetInt("equirectangularMap", position);
        }
    }
}
