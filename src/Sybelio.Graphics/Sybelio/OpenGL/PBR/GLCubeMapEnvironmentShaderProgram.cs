/*
 * Loads the cube map environment vertex and fragment shaders from embedded resources into one
 * program. Its setters forward view and projection matrices and an environment map integer to the
 * base SetMat4 and SetInt.
 */
using Sybelio.Graphics.Properties;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
    public class GLCubeMapEnvironmentShaderProgram : GLShaderProgram
    {
        public static GLCubeMapEnvironmentShaderProgram Create()
        {
            return new GLCubeMapEnvironmentShaderProgram
                (
                GLShader.FromBytes(Resources.GLCubeMapEnvironmentVertexShader, ShaderType.VertexShader),
                GLShader.FromBytes(Resources.GLCubeMapEnvironmentFragmentShader, ShaderType.FragmentShader)
                );
        }

        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        private GLCubeMapEnvironmentShaderProgram(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader)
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
        /// The integer is passed unchanged to environmentMap; nothing is validated here.
        /// </summary>
        public void SetEnvironmentMapPosition(int position)
        {
            this.SetInt("environmentMap", position);
        }
    }
}
