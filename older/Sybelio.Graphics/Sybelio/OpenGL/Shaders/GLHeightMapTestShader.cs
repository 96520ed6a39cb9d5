/*
 * Compiles a test program from two inline GLSL 3.30 sources. The vertex stage moves each vertex
 * along its normal by a height read from a texture, and the fragment stage paints the surface in
 * greys from that height. Create builds both stages with GLShader.FromSource. The two setters
 * forward the height range and the height map integer to the base SetFloat and SetInt.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.Shaders
{
    public class GLHeightMapTestShader : GLShaderProgram
    {
        public static GLHeightMapTestShader Create()
        {
            // The red channel h in [0,1] becomes 2h-1 for colour and 0.03h for displacement; for h
            // = 0.75, v_height is 0.5 and the vertex moves 0.0225 along its unit normal. The
            // position passes through projection and worldToView only.
            const string vsSource = @"  #version 330 core
                    layout (location = 0) in vec3 v_position;
                    layout (location = 1) in vec2 v_texcoord;
                    layout (location = 2) in vec3 v_normal;

                    uniform mat4 projection;
                    uniform mat4 worldToView;
                    uniform mat4 modelToWorld;

                    uniform float u_heightRange;
                    uniform sampler2D u_heightMap;
    
                    out float v_height;
    
                    void main() {
                        float h = texture(u_heightMap, v_texcoord).r;
                        float hBeforeScale = 2 * h - 1.0;
                        h = 0.03 * h;
                        // vec3 position = v_position;
                        vec3 position = v_position + (normalize(v_normal) * h);
                        v_height = hBeforeScale;
                        // v_height = 1.0f;
                        gl_Position =  projection * worldToView * vec4(position, 1.0);                        
                    }";

            // v_height is written to RGB; on a normalized colour buffer, negative values from h
            // below 0.5 clamp to black.
            const string fsSource =
            @"#version 330 core
                    out vec4 FragColor;
                    in float v_height;

                    void main() {
                        // use height for color;
                        FragColor = vec4(v_height, v_height, v_height, 1);
                    }";

            return new GLHeightMapTestShader(GLShader.FromSource(vsSource, ShaderType.VertexShader), GLShader.FromSource(fsSource, ShaderType.FragmentShader));
        }

        private GLHeightMapTestShader(GLShader vertexShader, GLShader fragmentShader) : base(vertexShader, fragmentShader)
        {
        }

        public void SetHeightRange(float hightRange)
        {
            this.SetFloat("u_heightRange", hightRange);
        }

        public void SetHeightMapPosition(int heightMapPosition)
        {
            this.SetInt("u_heightMap", heightMapPosition);
        }
    }
}
