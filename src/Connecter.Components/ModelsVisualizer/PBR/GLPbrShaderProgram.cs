/*
 * Compiles a PBR shader program from the embedded vertex and fragment shader resources, registers
 * seven named texture slots, and fills those slots from a material. Create and CreateAsync follow
 * the same path: they build both shaders from in-memory streams, construct the program, then
 * activate it and apply the height map scale. SetMaterial picks an overload by the material's
 * workflow, fills the shared slots, and only then activates the textures.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.Components.Properties;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class GLPbrShaderProgram : PbrShaderProgramBase, IGLPbrShaderProgram
    {
        public const float DefaultHeightmapScale = 0.015f;

        public static GLPbrShaderProgram Create(bool ownsTextures = false, float heightmapScale = DefaultHeightmapScale)
        {
            var program = CreateCore(Resources.VertextShader, Resources.FragmentShader, ownsTextures);
            InitializeShaderProgram(program, heightmapScale);
            return program;
        }

        /// <summary>
        /// Inside CreateCoreAsync the awaits use ConfigureAwait(false), so the constructor may run
        /// on a thread-pool thread. This method's own await does not, so InitializeShaderProgram
        /// resumes on the caller's captured context when one exists.
        /// </summary>
        public static async Task<GLPbrShaderProgram> CreateAsync(bool ownsTextures = false, float heightmapScale = DefaultHeightmapScale)
        {
            var program = await CreateCoreAsync(ownsTextures);
            InitializeShaderProgram(program, heightmapScale);
            return program;
        }

        /// <summary>
        /// The program is activated before the height scale is assigned, so it is the current
        /// program when that value is set and stays current for the caller.
        /// </summary>
        private static void InitializeShaderProgram(GLPbrShaderProgram shaderProgram, float heightmapScale)
        {
            shaderProgram.Activate();
            shaderProgram.HeightMapScale = heightmapScale;
        }

        private static GLPbrShaderProgram CreateCore(byte[] vertexShaderBytes, byte[] fragmentShaderBytes, bool ownsTextures)
        {
            // The streams wrap the resource bytes only while the shaders load and are disposed
            // once the program is constructed.
            using (var vertexShaderStream = new MemoryStream(vertexShaderBytes))
            {
                using (var fragmentShaderStream = new MemoryStream(fragmentShaderBytes))
                {
                    var vertexShader = GLShader.FromStream(vertexShaderStream, OpenTK.Graphics.OpenGL.ShaderType.VertexShader);
                    var fragmentShader = GLShader.FromStream(fragmentShaderStream, OpenTK.Graphics.OpenGL.ShaderType.FragmentShader);

                    return new GLPbrShaderProgram(vertexShader, fragmentShader, ownsTextures);
                }
            }
        }

        private static async Task<GLPbrShaderProgram> CreateCoreAsync(bool ownsTextures)
        {
            using (var vertexShaderStream = new MemoryStream(Resources.VertextShader))
            {
                using (var fragmentShaderStream = new MemoryStream(Resources.FragmentShader))
                {
                    var vertexShader = await GLShader.FromStreamAsync(vertexShaderStream, OpenTK.Graphics.OpenGL.ShaderType.VertexShader).ConfigureAwait(false);
                    var fragmentShader = await GLShader.FromStreamAsync(fragmentShaderStream, OpenTK.Graphics.OpenGL.ShaderType.FragmentShader).ConfigureAwait(false);

                    return new GLPbrShaderProgram(vertexShader, fragmentShader, ownsTextures);
                }
            }
        }

        /// <summary>
        /// These slot names are the same names that FillTextureSlot uses in the SetMaterial
        /// overloads below.
        /// </summary>
        private GLPbrShaderProgram(GLShader vertexShader, GLShader fragmentShader, bool ownsTextures)
            : base(vertexShader, fragmentShader, ownsTextures)
        {
            mShaderProgram.AddTextureSlot("albedoMap", false);
            mShaderProgram.AddTextureSlot("normalMap", false);
            mShaderProgram.AddTextureSlot("metallicMap", false);
            mShaderProgram.AddTextureSlot("roughnessMap", false);
            mShaderProgram.AddTextureSlot("aoMap", false);
            mShaderProgram.AddTextureSlot("heightMap", false);
            mShaderProgram.AddTextureSlot("opacityMap", false);
        }

        public override void SetMaterial(IGLPbrMaterial material)
        {
            // Any other Type throws before ActivateTextures runs. The casts rely on Type matching
            // the interface the material implements; a mismatch throws InvalidCastException.
            switch (material.Type)
            {
                case GLPbrMaterialType.MetallicRoughness:
                    SetMaterial((IGLPbrMetallicRoughnessMaterial)material);
                    break;
                case GLPbrMaterialType.SpecularGlossiness:
                    SetMaterial((IGLPbrSpecularGlossinessMaterial)material);
                    break;
                default:
                    throw new NotSupportedException("material type is not supported");
            }

            mShaderProgram.ActivateTextures();
        }

        public void SetHasTexCoords(bool hasTexCoords)
        {
        }

        private void SetMaterial(IGLPbrMetallicRoughnessMaterial material)
        {
            mShaderProgram.SetBool("metallicWorkflow", true);
            mShaderProgram.FillTextureSlot("albedoMap", material.BaseColor);
            mShaderProgram.FillTextureSlot("metallicMap", material.MetallicMap);
            mShaderProgram.FillTextureSlot("roughnessMap", material.RoughnessMap);
            FillCommonMapSlots(material);
        }

        /// <summary>
        /// This workflow puts its specular and glossiness maps into the metallic and roughness
        /// slots and sets metallicWorkflow to false to mark that layout.
        /// </summary>
        private void SetMaterial(IGLPbrSpecularGlossinessMaterial material)
        {
            mShaderProgram.SetBool("metallicWorkflow", false);
            mShaderProgram.FillTextureSlot("albedoMap", material.Diffuse);
            mShaderProgram.FillTextureSlot("metallicMap", material.SpecularMap);
            mShaderProgram.FillTextureSlot("roughnessMap", material.GlossinessMap);
            FillCommonMapSlots(material);
        }

        private void FillCommonMapSlots(IGLPbrMaterial material)
        {
            mShaderProgram.FillTextureSlot("normalMap", material.NormalMap);
            mShaderProgram.FillTextureSlot("aoMap", material.AoMap);

            // Parallax is turned on only when a height map is present. Otherwise the heightMap
            // slot is not refilled and keeps its last texture, with enableParallax false.
            if (material.HeightMapSlot.IsNotEmpty)
            {
                mShaderProgram.SetBool("enableParallax", true);
                mShaderProgram.FillTextureSlot("heightMap", material.HeightMapSlot.Texture);
            }
            else
            {
                mShaderProgram.SetBool("enableParallax", false);
            }

            // The opacity slot is filled whether or not it is empty, unlike the height map.
            mShaderProgram.FillTextureSlot("opacityMap", material.OpacityMapSlot.Texture);
        }
    }
}
