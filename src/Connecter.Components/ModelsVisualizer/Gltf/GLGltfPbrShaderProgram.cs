/*
 * Sets up a GPU shader program for glTF-style PBR materials and feeds each material's textures and
 * factors to it as uniforms. The factories wrap the embedded vertex and fragment shader bytes in
 * memory streams, create GLShader objects from them, construct the program (which registers eight
 * named texture slots) and then activate it. SetMaterial branches on the material's workflow type
 * and fills the wrapped mShaderProgram with texture bindings, texture-coordinate channels and
 * transforms, and scalar factors, then activates the textures. Both workflows share the
 * "albedoMap" and "metallicRoughnessMap" slots, and the "metallicWorkflow" flag records which
 * workflow filled them.
 */
using System.Threading.Tasks;
using System.IO;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Components.Properties;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    /// <summary>
    /// The constructor is private, so instances come only from Create or CreateAsync; ownsTextures
    /// is passed through unchanged to the base class.
    /// </summary>
    internal class GLGltfPbrShaderProgram : PbrShaderProgramBase, IGLPbrShaderProgram
    {
        /// <summary>
        /// Synchronous path: creates both shaders from the resource bytes, builds the program and
        /// activates it before returning it.
        /// </summary>
        public static GLGltfPbrShaderProgram Create(bool ownsTextures = false)
        {
            var shaderProgram = CreateCore(Resources.GltVertextShader, Resources.GltfFragmentShader, ownsTextures);

            InitializeShaderProgram(shaderProgram);

            return shaderProgram;
        }

        /// <summary>
        /// This await has no ConfigureAwait(false), so InitializeShaderProgram resumes on the
        /// caller's captured context even though the inner awaits in CreateCoreAsync do not.
        /// </summary>
        public static async Task<GLGltfPbrShaderProgram> CreateAsync(bool ownsTextures = false)
        {
            var shaderProgram = await CreateCoreAsync(ownsTextures);

            InitializeShaderProgram(shaderProgram);

            return shaderProgram;
        }

        /// <summary>
        /// Activation is the only post-construction step, kept in one place so both factories end
        /// in the same state.
        /// </summary>
        private static void InitializeShaderProgram(GLGltfPbrShaderProgram shaderProgram)
        {
            shaderProgram.Activate();
        }

        /// <summary>
        /// The using blocks dispose both streams as soon as the constructor returns, so the shaders
        /// must be created from them before that point.
        /// </summary>
        private static GLGltfPbrShaderProgram CreateCore(byte[] vertexShaderBytes, byte[] fragmentShaderBytes, bool ownsTextures)
        {
            using (var vertexStream = new MemoryStream(vertexShaderBytes))
            using (var fragmentStream = new MemoryStream(fragmentShaderBytes))
            {
                var vertexShader = GLShader.FromStream(vertexStream, ShaderType.VertexShader);
                var fragmentShader = GLShader.FromStream(fragmentStream, ShaderType.FragmentShader);

                return new GLGltfPbrShaderProgram(vertexShader, fragmentShader, ownsTextures);
            }
        }

        /// <summary>
        /// Same steps as CreateCore, but reads the resources itself and awaits shader creation;
        /// because of ConfigureAwait(false) the constructor may run off the caller's context.
        /// </summary>
        private static async Task<GLGltfPbrShaderProgram> CreateCoreAsync(bool ownsTextures)
        {
            using (var vertexStream = new MemoryStream(Resources.GltVertextShader))
            using (var fragmentStream = new MemoryStream(Resources.GltfFragmentShader))
            {
                var vertexShader = await GLShader.FromStreamAsync(vertexStream, ShaderType.VertexShader).ConfigureAwait(false);
                var fragmentShader = await GLShader.FromStreamAsync(fragmentStream, ShaderType.FragmentShader).ConfigureAwait(false);

                return new GLGltfPbrShaderProgram(vertexShader, fragmentShader, ownsTextures);
            }
        }

        /// <summary>
        /// Slot names registered here are the same strings later passed to FillTextureSlot; a name
        /// used there that was not added here would have no slot.
        /// </summary>
        private GLGltfPbrShaderProgram(GLShader vertexShader, GLShader fragmentShader, bool ownsTextures) : base(vertexShader, fragmentShader, ownsTextures)
        {
            mShaderProgram.AddTextureSlot("albedoMap");
            mShaderProgram.AddTextureSlot("normalMap");
            mShaderProgram.AddTextureSlot("metallicRoughnessMap");
            mShaderProgram.AddTextureSlot("aoMap");
            mShaderProgram.AddTextureSlot("emissiveMap");
            mShaderProgram.AddTextureSlot("clearcoatMap");
            mShaderProgram.AddTextureSlot("clearcoatNormalMap");
            mShaderProgram.AddTextureSlot("clearcoatRoughnessMap");
        }

        /// <summary>
        /// Sets the "hasTexCoords" flag for meshes that do or do not carry texture coordinates; it
        /// is independent of SetMaterial.
        /// </summary>
        public void SetHasTexCoords(bool value)
        {
            mShaderProgram.SetBool("hasTexCoords", value);
        }

        /// <summary>
        /// An unknown material type throws NotSupportedException before ActivateTextures is
        /// reached, so only a successful branch activates textures.
        /// </summary>
        public override void SetMaterial(IGLPbrMaterial material)
        {
            switch (material.Type)
            {
                case GLPbrMaterialType.MetallicRoughness:
                    SetMaterial((IGLPbrMetallicRoughnessMaterial)(object)material);
                    break;
                case GLPbrMaterialType.SpecularGlossiness:
                    SetMaterial((IGLPbrSpecularGlossinessMaterial)(object)material);
                    break;
                default:
                    throw new System.NotSupportedException("material type is not supported");
            }

            // Runs after every slot for this material has been filled, so the activated textures
            // reflect the current material.
            mShaderProgram.ActivateTextures();
        }

        /// <summary>
        /// Metallic-roughness order: base color into albedoMap, then the metallic-roughness map,
        /// clearcoat, base color factor, the shared maps and the shared scalar parameters.
        /// </summary>
        private void SetMaterial(IGLPbrMetallicRoughnessMaterial material)
        {
            mShaderProgram.SetBool("metallicWorkflow", true);

            var baseColorSlot = material.BaseColorMapSlot;
            var baseColorTextureSettings = baseColorSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("albedoMap", baseColorSlot.Texture);
            mShaderProgram.SetInt("albedoTexCoordsChannel", baseColorTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("albedoTexCoordsTransform", baseColorTextureSettings.TexCoordsTransform);

            ActivateMetallicRoughness(material);
            ActivateClearCoat(material);

            mShaderProgram.SetVec4("baseColorFactor", material.BaseColorFactor());

            ActivateCommonMaps(material);
            SetCommonParameters(material);
        }

        /// <summary>
        /// Specular-glossiness order mirrors the metallic path but skips clearcoat and sets
        /// "metallicWorkflow" to false.
        /// </summary>
        private void SetMaterial(IGLPbrSpecularGlossinessMaterial material)
        {
            mShaderProgram.SetBool("metallicWorkflow", false);

            var diffuseSlot = material.DiffuseMapSlot;
            var diffuseTextureSettings = diffuseSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("albedoMap", diffuseSlot.Texture);
            mShaderProgram.SetInt("albedoTexCoordsChannel", diffuseTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("albedoTexCoordsTransform", diffuseTextureSettings.TexCoordsTransform);

            ActivateSpecularGlossiness(material);

            // The diffuse factor is written to the same "baseColorFactor" uniform that the
            // metallic path uses for its base color.
            mShaderProgram.SetVec4("baseColorFactor", material.DiffuseFactor());

            ActivateCommonMaps(material);
            SetCommonParameters(material);
        }

        void ActivateMetallicRoughness(IGLPbrMetallicRoughnessMaterial material)
        {
            var metallicRoughnessSlot = material.MetallicRoughnessMapSlot;
            var metallicRoughnessTextureSettings = metallicRoughnessSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("metallicRoughnessMap", metallicRoughnessSlot.Texture);
            mShaderProgram.SetInt("metallicRoughnessTexCoordsChannel", metallicRoughnessTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("metallicRoughnessTexCoordsTransform", metallicRoughnessTextureSettings.TexCoordsTransform);
        }

        /// <summary>
        /// The specular-glossiness texture and its coordinate settings go into the
        /// metallicRoughnessMap slot and its uniforms; "metallicWorkflow" tells the two uses apart.
        /// </summary>
        void ActivateSpecularGlossiness(IGLPbrSpecularGlossinessMaterial material)
        {
            var specularGlossinessSlot = material.SpecularGlossinessMapSlot;
            var specularGlossinessTextureSettings = specularGlossinessSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("metallicRoughnessMap", specularGlossinessSlot.Texture);
            mShaderProgram.SetInt("metallicRoughnessTexCoordsChannel", specularGlossinessTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("metallicRoughnessTexCoordsTransform", specularGlossinessTextureSettings.TexCoordsTransform);
        }

        /// <summary>
        /// When ClearCoatSettings() returns null, only "hasClearcoat" is set to false and the other
        /// clearcoat uniforms keep whatever values they last held.
        /// </summary>
        void ActivateClearCoat(IGLPbrMetallicRoughnessMaterial material)
        {
            var materialClearcoat = material.ClearCoatSettings();

            if (materialClearcoat != null)
            {
                mShaderProgram.SetBool("hasClearcoat", true);

                mShaderProgram.FillTextureSlot("clearcoatMap", materialClearcoat.ClearcoatTexture);
                mShaderProgram.SetInt("clearcoatMapTexCoordsChannel", materialClearcoat.ClearcoatTextureSettings.TexCoordsChannel);
                mShaderProgram.SetMat4("clearcoatMapTexCoordsTransform", materialClearcoat.ClearcoatTextureSettings.TexCoordsTransform);

                // The clearcoat normal texture is optional: when it is null, only
                // "hasClearcoatNormalTexture" is set to false and its slot and coordinate uniforms
                // are left untouched.
                if (materialClearcoat.ClearcoatNormalTexture != null)
                {
                    mShaderProgram.SetBool("hasClearcoatNormalTexture", true);

                    mShaderProgram.FillTextureSlot("clearcoatNormalMap", materialClearcoat.ClearcoatNormalTexture);
                    mShaderProgram.SetInt("clearcoatNormalMapTexCoordsChannel", materialClearcoat.ClearcoatNormalTextureSettings.TexCoordsChannel);
                    mShaderProgram.SetMat4("clearcoatNormalMapTexCoordsTransform", materialClearcoat.ClearcoatNormalTextureSettings.TexCoordsTransform);
                }
                else
                {
                    mShaderProgram.SetBool("hasClearcoatNormalTexture", false);
                }

                // Unlike the normal texture, the clearcoat roughness texture and its settings are
                // used without a null check.
                mShaderProgram.FillTextureSlot("clearcoatRoughnessMap", materialClearcoat.ClearcoatRoughnessTexture);
                mShaderProgram.SetInt("clearcoatRoughnessMapTexCoordsChannel", materialClearcoat.ClearcoatRoughnessTextureSettings.TexCoordsChannel);
                mShaderProgram.SetMat4("clearcoatRoughnessMapTexCoordsTransform", materialClearcoat.ClearcoatRoughnessTextureSettings.TexCoordsTransform);

                mShaderProgram.SetFloat("clearcoatFactor", materialClearcoat.ClearcoatFactor);
                mShaderProgram.SetFloat("clearcoatRoughnessFactor", materialClearcoat.ClearcoatRoughnessFactor);
            }
            else
            {
                mShaderProgram.SetBool("hasClearcoat", false);
            }
        }

        /// <summary>
        /// Normal, ambient occlusion and emissive maps are read the same way for both workflows,
        /// each with its own coordinate channel and transform.
        /// </summary>
        void ActivateCommonMaps(IGLPbrMaterial material)
        {
            var normalSlot = material.NormalMapSlot;
            var normalTextureSettings = normalSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("normalMap", normalSlot.Texture);
            mShaderProgram.SetInt("normalTexCoordsChannel", normalTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("normalTexCoordsTransform", normalTextureSettings.TexCoordsTransform);

            var aoSlot = material.AoMapSlot;
            var aoTextureSettings = aoSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("aoMap", aoSlot.Texture);
            mShaderProgram.SetInt("aoTexCoordsChannel", aoTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("aoTexCoordsTransform", aoTextureSettings.TexCoordsTransform);

            var emissiveSlot = material.EmissiveMapSlot;
            var emissiveTextureSettings = emissiveSlot.TextureSettings();
            mShaderProgram.FillTextureSlot("emissiveMap", emissiveSlot.Texture);
            mShaderProgram.SetInt("emissiveTexCoordsChannel", emissiveTextureSettings.TexCoordsChannel);
            mShaderProgram.SetMat4("emissiveTexCoordsTransform", emissiveTextureSettings.TexCoordsTransform);
        }

        /// <summary>
        /// Both factor pairs (metallic/roughness and specular/glossiness) are sent for every
        /// material, whatever its workflow.
        /// </summary>
        void SetCommonParameters(IGLPbrMaterial material)
        {
            mShaderProgram.SetFloat("metallicFactor", material.MetallicFactor());
            mShaderProgram.SetFloat("roughnessFactor", material.RoughtnessFactor());
            mShaderProgram.SetVec3("specularFactor", material.SpecularFactor());
            mShaderProgram.SetFloat("glossinessFactor", material.GlossinessFactor());

            SetAlphaMode(material);

            mShaderProgram.SetBool("isMaterialDoubleSided", material.IsDoubleSided());
        }

        /// <summary>
        /// Alpha handling is optional: null settings only set "hasAlphaMode" to false and leave the
        /// mode and cutoff uniforms as they were.
        /// </summary>
        void SetAlphaMode(IGLPbrMaterial material)
        {
            var materialAlphaMode = material.AlphaModeSettings();

            if (materialAlphaMode != null)
            {
                mShaderProgram.SetBool("hasAlphaMode", true);

                // The enum is sent as its integer value, so the numbering of AlphaMode must match
                // the values that "alphaMode" is compared against.
                mShaderProgram.SetInt("alphaMode", (int)materialAlphaMode.AlphaMode);
                mShaderProgram.SetFloat("alphaCutoff", materialAlphaMode.AlphaCutoff);
            }
            else
            {
                mShaderProgram.SetBool("hasAlphaMode", false);
            }
        }
    }
}
