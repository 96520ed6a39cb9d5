/*
 * Pairs the shared cubemap vertex shader resource with the equirectangular-to-cubemap fragment
 * shader in one program. Three setters forward values to the base SetMat4 and SetInt under the
 * fixed uniform names view, projection and equirectangularMap.
 */
using Sybelio.OpenGL.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLEquirectangularMapToCubeMapShaderProgram : GLShaderProgram
    {
        public static GLEquirectangularMapToCubeMapShaderProgram Create()
        {
            return new GLEquirectangularMapToCubeMapShaderProgram
                (
                GLShader.FromBytes(Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLEquirectangularToCubemapFragmentShader, ShaderType.FragmentShader)
                );
        }

        /// <summary>
        /// Private, so instances come only from Create, which loads both stages from resources.
        /// </summary>
        private GLEquirectangularMapToCubeMapShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader)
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
        /// The integer is passed unchanged to equirectangularMap; no range check happens here.
        /// </summary>
        public void SetEquirectangularMapPosition(int position)
        {
            this.SetInt("equirectangularMap", position);
        }
    }
}
