/*
 * Builds a shader program from two embedded resources, the BRDF integration vertex and fragment
 * shaders, each compiled by GLShader.FromBytes with its stage type; it adds no uniform setters of
 * its own.
 */
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL.Properties;

namespace Sybelio.OpenGL.PBR
{
    public class GLBrdfIntegrationMapShaderProgram : GLShaderProgram
    {
        public static GLBrdfIntegrationMapShaderProgram Create()
        {
            return new GLBrdfIntegrationMapShaderProgram
                (
                GLShader.FromBytes(Resources.GLBrdfIntegrationMapVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLBrdfIntegrationMapFragmentShader, ShaderType.FragmentShader)
                );
        }

        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        private GLBrdfIntegrationMapShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader)
        {
        }
    }
}
