/*
 * Builds a shader program from a cubemap vertex shader and a prefiltered-map fragment shader, both
 * read from embedded resource bytes. Its setters write the view, projection, environment-map and
 * roughness uniforms by name through the base class.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.PBR
{
	public class GLPrefilteredMapShaderProgram : GLShaderProgram
	{
		public static GLPrefilteredMapShaderProgram Create()
		{
            return new GLPrefilteredMapShaderProgram(GLShader.FromBytes(Sybelio.OpenGL.Properties.Resources.GLCubemapVertexShader, ShaderType.VertexShader),
                                                     GLShader.FromBytes(Sybelio.OpenGL.Properties.Resources.GLPrefilteredMapFragmentShader, ShaderType.FragmentShader));
		}

		/// <summary>
		/// Private, so callers must go through Create and always get this resource-defined shader
		/// pair.
		/// </summary>
		private GLPrefilteredMapShaderProgram(GLShader vertexShader, GLShader fragmentShader)
			: base(vertexShader, fragmentShader)
		{
		}


        public void SetViewMatrix(Matrix4 m)
        {
            SetMat4("view", m);
        }

        public void SetProjectionMatrix(Matrix4 m)
        {
            SetMat4("projection", m);
        }

        public void SetEnvironmentMapPosition(int position)
        {
            // The environment map is given as an integer position, not as a texture object.
            SetInt("environmentMap", position);
        }

        public void SetRoughness(float roughness)
        {
            SetFloat("roughness", roughness);
        }

	}
}
