/*
 * A shader program that pushes each vertex outward along its normal by a height sampled from a
 * texture and colors fragments gray according to that height. Create compiles the embedded GLSL
 * sources and passes them to the private constructor, whose base call links the program and leaves
 * it active. The attribute location constants match the layout qualifiers in the vertex source.
 * SetHeightMapPosition sets the sampler to a texture unit index.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.Shaders
{
    public class GLHeightMapTestShader : GLShaderProgram
    {
        /// <summary>
        /// These must stay equal to the layout locations 0, 1 and 2 in the vertex source below.
        /// </summary>
        public const int PositionsAttributeLocation = 0;
        public const int TexCoordsAttributeLocation = 1;
        public const int NormalsAttributeLocation = 2;

        public static GLHeightMapTestShader Create()
        {
            // The height is read from the red channel. A sample of 0.5 gives a color value of
            // 2·0.5−1 = 0 and a displacement of 0.015 along the normal. A sample of 1 gives a
            // color value of 1 and a displacement of 0.03.
            var vertexShader = GLShader.FromSource(
                @"  #version 330 core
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
                    }",
                    ShaderType.VertexShader);

            // The interpolated value goes into the red, green and blue channels alike, which gives
            // gray shades with full alpha.
            var flagmentShader = GLShader.FromSource(
                @"#version 330 core
                    out vec4 FragColor;
                    in float v_height;

                    void main() {
                        // use height for color;
                        FragColor = vec4(v_height, v_height, v_height, 1);
                    }",
                    ShaderType.FragmentShader);

            return new GLHeightMapTestShader(vertexShader, flagmentShader);
        }

        /// <summary>
        /// Private, so instances come only from Create, which supplies the matching sources.
        /// </summary>
        private GLHeightMapTestShader(GLShader vertexShader, GLShader fragmentShader)
            : base(vertexShader, fragmentShader)
        {
        }

        public void SetHeightRange(float hightRange)
        {
            // SetFloat uses glUniform, so this program must be the one in use when this is called.
            SetFloat("u_heightRange", hightRange);
        }

        public void SetHeightMapPosition(int heightMapPosition)
        {
            // Expects a texture unit index, the same form that GLShaderTextureSlot.Activate writes
            // to sampler uniforms.
            SetInt("u_heightMap", heightMapPosition);
        }
    }
}
