/*
 * Builds PBR materials for glTF primitives from the file metadata in the GltfFileReader, with
 * matching synchronous and asynchronous entry points. A primitive's material index is looked up in
 * a per-loader cache. On a miss, the material's metadata decides between a specular-glossiness
 * builder (when the KHR specular-glossiness extension is present) and a metallic-roughness
 * builder. Each builder is filled with colors and textures through a shared slot filler, then
 * defaults, and built; the result then gets alpha mode and double-sided settings.
 * Metallic-roughness materials also get clearcoat settings when the clearcoat extension is
 * present.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Components.ModelsVisualizer.Gltf.MaterialLoading;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    /// <summary>
    /// Both LoadMaterial and LoadMaterialAsync share the same cache, so a material built by one
    /// call path is returned as-is by the other for the same index.
    /// </summary>
    internal class GltfPbrMaterialLoader
    {
        private readonly GltfFileReader mGltfFileReader;
        /// <summary>
        /// The texture reader is shared: the slot filler uses it for the regular PBR slots, and
        /// LoadClearCoatIfAvailable uses it directly for the clearcoat textures.
        /// </summary>
        private readonly GltfPbrMaterialTextureReader mTextureReader;
        private readonly GltfPbrMaterialTextureSlotFiller mTextureSlotFiller;
        /// <summary>
        /// Keyed by the glTF material index, so primitives that reference the same index get the
        /// same IMaterial instance.
        /// </summary>
        private readonly Dictionary<int, IMaterial> mLoadedMaterials = new Dictionary<int, IMaterial>();

        public GltfPbrMaterialLoader(GltfFileReader gltfFileReader)
        {
            this.mGltfFileReader = gltfFileReader;
            mTextureReader = new GltfPbrMaterialTextureReader(gltfFileReader);
            // The slot filler is built over the same texture reader, so both read textures from
            // the one GltfFileReader.
            mTextureSlotFiller = new GltfPbrMaterialTextureSlotFiller(mTextureReader);
        }

        /// <summary>
        /// Primitives with no material index get a newly built default metallic-roughness material
        /// on every call; these are not cached.
        /// </summary>
        public IMaterial LoadMaterial(GltfPrimitiveMetadata primitiveMetadata)
        {
            IMaterial material = null;

            if (primitiveMetadata.Material != null)
            {
                if (!mLoadedMaterials.TryGetValue(primitiveMetadata.Material.Value, out material))
                {
                    // The index comes straight from the primitive and is used to index the file's
                    // material list without a range check here.
                    var gltfMaterial = this.mGltfFileReader.GltfMetadata.Materials[primitiveMetadata.Material.Value];

                    if (ShouldLoadSpecularGlossiness(gltfMaterial))
                    {
                        material = LoadSpecularGlossinessMaterial(gltfMaterial);
                    }
                    else
                    {
                        material = LoadMetallicRoughnessMaterial(gltfMaterial);
                    }

                    // Alpha mode and double-sided flags are applied to the built material, after
                    // either builder path, so they hold for both material kinds.
                    mTextureSlotFiller.FillAlphaModeSettings(material, gltfMaterial);
                    mTextureSlotFiller.FillDoubleSidedAttribute(material, gltfMaterial);
                }

                // Runs on both cache hits and misses, recording the returned material under its
                // index.
                mLoadedMaterials.AddOrUpdate(primitiveMetadata.Material.Value, material);
            }
            else
            {
                material = CreateDefaultMaterial();
            }

            return material;
        }

        /// <summary>
        /// Follows the same steps and order as LoadMaterial; only the texture fills are awaited,
        /// while defaults, clearcoat, alpha mode and double-sided settings stay synchronous.
        /// </summary>
        public async Task<IMaterial> LoadMaterialAsync(GltfPrimitiveMetadata primitiveMetadata)
        {
            IMaterial material = null;

            if (primitiveMetadata.Material != null)
            {
                if (!mLoadedMaterials.TryGetValue(primitiveMetadata.Material.Value, out material))
                {
                    GltfMaterialMetadata gltfMaterial = this.mGltfFileReader.GltfMetadata.Materials[primitiveMetadata.Material.Value];

                    if (ShouldLoadSpecularGlossiness(gltfMaterial))
                    {
                        material = await LoadSpecularGlossinessMaterialAsync(gltfMaterial);
                    }
                    else
                    {
                        material = await LoadMetallicRoughnessMaterialAsync(gltfMaterial);
                    }

                    mTextureSlotFiller.FillAlphaModeSettings(material, gltfMaterial);
                    mTextureSlotFiller.FillDoubleSidedAttribute(material, gltfMaterial);
                }

                mLoadedMaterials.AddOrUpdate(primitiveMetadata.Material.Value, material);
            }
            else
            {
                material = CreateDefaultMaterial();
            }

            return material;
        }

        private bool ShouldLoadSpecularGlossiness(GltfMaterialMetadata materialMetadata)
        {
            return materialMetadata.HasKhrMaterialsPbrSpecularGlossinessExtension();
        }

        /// <summary>
        /// Gets the same fallback maps as a metallic-roughness material whose metadata supplies no
        /// textures, but reads nothing from the file and adds no clearcoat.
        /// </summary>
        private IMaterial CreateDefaultMaterial()
        {
            using (var metallicRoughnessMaterialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false))
            {
                // Requests texture ownership for the built material, since the textures come from
                // this loader and are not kept elsewhere.
                metallicRoughnessMaterialBuilder.WithOwnsTextures(true);
                mTextureSlotFiller.FillDefaultMetallicRoughnessMapsIfNecessary(metallicRoughnessMaterialBuilder);
                return metallicRoughnessMaterialBuilder.Build();
            }
        }

        private IMaterial LoadSpecularGlossinessMaterial(GltfMaterialMetadata materialMetadata)
        {
            using (GLPbrSpecularGlossinessMaterialBuilder specularGlossinessMaterialBuilder = new GLPbrSpecularGlossinessMaterialBuilder(false))
            {
                specularGlossinessMaterialBuilder.WithOwnsTextures(true);

                GltfMaterialPbrSpecularGlossinessExtension specularGlossinessExtension = materialMetadata.GetKhrMaterialsPbrSpecularGlossinessExtension();

                // Without the extension, diffuse and specular-glossiness slots stay empty here and
                // are left to the common textures and the default-map step.
                if (specularGlossinessExtension != null)
                {
                    mTextureSlotFiller.FillDiffuseColor(specularGlossinessExtension, specularGlossinessMaterialBuilder);
                    mTextureSlotFiller.FillSpecularGlossiness(specularGlossinessExtension, specularGlossinessMaterialBuilder);
                }

                mTextureSlotFiller.FillCommonTextures(materialMetadata, specularGlossinessMaterialBuilder);
                // Defaults are applied last, after every fill from the file.
                mTextureSlotFiller.FillDefaultSpecularGlossinessMapsIfNecessary(specularGlossinessMaterialBuilder);
                return specularGlossinessMaterialBuilder.Build();
            }
        }

        private IMaterial LoadMetallicRoughnessMaterial(GltfMaterialMetadata materialMetadata)
        {
            using (GLPbrMetallicRoughnessMaterialBuilder metallicRoughnessMaterialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false))
            {
                metallicRoughnessMaterialBuilder.WithOwnsTextures(true);

                // A material with no pbrMetallicRoughness block skips base color and
                // metallic-roughness and relies on the default-map step for those slots.
                if (materialMetadata.PbrMetallicRoughness != null)
                {
                    mTextureSlotFiller.FillBaseColor(materialMetadata.PbrMetallicRoughness, metallicRoughnessMaterialBuilder);
                    mTextureSlotFiller.FillMetallicRoughness(materialMetadata.PbrMetallicRoughness, metallicRoughnessMaterialBuilder);
                }

                mTextureSlotFiller.FillCommonTextures(materialMetadata, metallicRoughnessMaterialBuilder);
                mTextureSlotFiller.FillDefaultMetallicRoughnessMapsIfNecessary(metallicRoughnessMaterialBuilder);

                GLPbrMetallicRoughnessMaterial metallicRoughnessMaterial = metallicRoughnessMaterialBuilder.Build();
                // Clearcoat is set on the already built material, so it is added after Build
                // rather than through the builder; specular-glossiness materials never get it.
                LoadClearCoatIfAvailable(metallicRoughnessMaterial, materialMetadata);

                return metallicRoughnessMaterial;
            }
        }

        private async Task<IMaterial> LoadMetallicRoughnessMaterialAsync(GltfMaterialMetadata materialMetadata)
        {
            using (GLPbrMetallicRoughnessMaterialBuilder metallicRoughnessMaterialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false))
            {
                metallicRoughnessMaterialBuilder.WithOwnsTextures(true);

                if (materialMetadata.PbrMetallicRoughness != null)
                {
                    await mTextureSlotFiller.FillBaseColorAsync(materialMetadata.PbrMetallicRoughness, metallicRoughnessMaterialBuilder);
                    await mTextureSlotFiller.FillMetallicRoughnessAsync(materialMetadata.PbrMetallicRoughness, metallicRoughnessMaterialBuilder);
                }

                await mTextureSlotFiller.FillCommonTexturesAsync(materialMetadata, metallicRoughnessMaterialBuilder);
                mTextureSlotFiller.FillDefaultMetallicRoughnessMapsIfNecessary(metallicRoughnessMaterialBuilder);

                GLPbrMetallicRoughnessMaterial metallicRoughnessMaterial = metallicRoughnessMaterialBuilder.Build();
                LoadClearCoatIfAvailable(metallicRoughnessMaterial, materialMetadata);

                return metallicRoughnessMaterial;
            }
        }

        /// <summary>
        /// Mirrors LoadSpecularGlossinessMaterial, awaiting each fill in the same order before the
        /// synchronous default step and Build.
        /// </summary>
        private async Task<IMaterial> LoadSpecularGlossinessMaterialAsync(GltfMaterialMetadata materialMetadata)
        {
            using (GLPbrSpecularGlossinessMaterialBuilder specularGlossinessMaterialBuilder = new GLPbrSpecularGlossinessMaterialBuilder(false))
            {
                specularGlossinessMaterialBuilder.WithOwnsTextures(true);

                GltfMaterialPbrSpecularGlossinessExtension specularGlossinessExtension = materialMetadata.GetKhrMaterialsPbrSpecularGlossinessExtension();

                if (specularGlossinessExtension != null)
                {
                    await mTextureSlotFiller.FillDiffuseColorAsync(specularGlossinessExtension, specularGlossinessMaterialBuilder);
                    await mTextureSlotFiller.FillSpecularGlossinessAsync(specularGlossinessExtension, specularGlossinessMaterialBuilder);
                }

                await mTextureSlotFiller.FillCommonTexturesAsync(materialMetadata, specularGlossinessMaterialBuilder);
                mTextureSlotFiller.FillDefaultSpecularGlossinessMapsIfNecessary(specularGlossinessMaterialBuilder);
                return specularGlossinessMaterialBuilder.Build();
            }
        }

        /// <summary>
        /// Copies the clearcoat and clearcoat-roughness factors from the extension, then reads up
        /// to three textures. Each TryReadTexture call stores a texture and its settings into
        /// clearCoatSettings only through its callback.
        /// </summary>
        private void LoadClearCoatIfAvailable(GLPbrMetallicRoughnessMaterial material, GltfMaterialMetadata materialMetadata)
        {
            if (materialMetadata.HasKhrMaterialsClearcoatExtension())
            {
                var clearCoatExtension = materialMetadata.GetKhrMaterialsClearcoatExtension();
                var clearCoatSettings = new GltfMaterialClearCoatSettings
                {
                    ClearcoatFactor = clearCoatExtension.ClearcoatFactor,
                    ClearcoatRoughnessFactor = clearCoatExtension.ClearcoatRoughnessFactor
                };

                mTextureReader.TryReadTexture(clearCoatExtension.ClearcoatNormalTexture, (texture, textureSettings) =>
                {
                    clearCoatSettings.ClearcoatNormalTexture = texture;
                    clearCoatSettings.ClearcoatNormalTextureSettings = textureSettings;
                });
                mTextureReader.TryReadTexture(clearCoatExtension.ClearcoatRoughnessTexture, (texture, textureSettings) =>
                {
                    clearCoatSettings.ClearcoatRoughnessTexture = texture;
                    clearCoatSettings.ClearcoatRoughnessTextureSettings = textureSettings;
                });
                mTextureReader.TryReadTexture(clearCoatExtension.ClearcoatTexture, (texture, textureSettings) =>
                {
                    clearCoatSettings.ClearcoatTexture = texture;
                    clearCoatSettings.ClearcoatTextureSettings = textureSettings;
                });

                // Missing clearcoat and roughness textures are replaced by 256x256 white textures
                // with default settings. For example, an extension with only a normal texture ends
                // with that normal texture plus two white textures, while the normal slot has no
                // such fallback and stays null when absent.
                if (clearCoatSettings.ClearcoatTexture == null)
                {
                    clearCoatSettings.ClearcoatTexture = GLTexture2DFactory.CreateWhiteTexture(256, 256);
                    clearCoatSettings.ClearcoatTextureSettings = GltfTextureSettings.Default;
                }

                if (clearCoatSettings.ClearcoatRoughnessTexture == null)
                {
                    clearCoatSettings.ClearcoatRoughnessTexture = GLTexture2DFactory.CreateWhiteTexture(256, 256);
                    clearCoatSettings.ClearcoatRoughnessTextureSettings = GltfTextureSettings.Default;
                }

                material.SetClearCoatSettings(clearCoatSettings);
            }
        }
    }
}
