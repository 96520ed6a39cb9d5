/*
 * Builds the shader program that renders a BRDF integration map from a vertex and a fragment
 * shader stored as embedded resource bytes. Create wraps each resource in a GLShader with its
 * stage type and hands both to the GLShaderProgram base.
 */
using OpenTK.Graphics.OpenGL;
using Sybelio.Graphics;


namespace Sybelio.OpenGL.PBR
{
    public class GLBrdfIntegrationMapShaderProgram : GLShaderProgram
    {
        public static GLBrdfIntegrationMapShaderProgram Create()
        {
            return new GLBrdfIntegrationMapShaderProgram(
                GLShader.FromBytes(Sybelio.Graphics.Properties.Resources.GLBrdfIntegrationMapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Sybelio.Graphics.Properties.Resources.GLBrdfIntegrationMapFragmentShader, ShaderType.FragmentShader));
        }

        /// <summary>
        /// Private, so instances come only from Create, which supplies the matching embedded shader
        /// pair.
        /// </summary>
        private GLBrdfIntegrationMapShaderProgram(GLShader vertexShader, GLShader fragmentShader)
            : base(vertexShader, fragmentShader)
        {
        }
    }
}
