/*
 * Turns glTF material metadata into OpenGL PBR material builder contents, for both the
 * metallic-roughness model and the specular-glossiness extension. The color and specular/metallic
 * fill methods hand a texture to the shared reader with a target slot, then copy the matching
 * factors into the builder's additional parameters. The default-map methods belong after those
 * fills, because they put a flat-color texture only into slots that are still empty. Synchronous
 * and async variants follow the same steps in the same order. Alpha mode and double-sided settings
 * go onto the finished material, not the builder.
 */
using System;
using System.Threading.Tasks;
using OpenTK;
using OpenTK.Graphics;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.Gltf.MaterialLoading
{
	/// <summary>
	/// KHR_materials_pbrSpecularGlossiness and Pbr-Metallic-Roughness:
	/// GLTF Common Extensions user texture etc. in the "texture" part
	/// Sets texture to the material builder
	/// </summary>
	internal class GltfPbrMaterialTextureSlotFiller
	{
		/// <summary>
		/// Every texture in this class goes through this reader, which receives the builder and the
		/// slot the texture belongs in.
		/// </summary>
		private readonly GltfPbrMaterialTextureReader mTextureReader;
		
		public GltfPbrMaterialTextureSlotFiller(GltfPbrMaterialTextureReader textureReader)
		{
			this.mTextureReader = textureReader;
		}

		#region PbrSpecular extension
		public void FillDiffuseColor(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			// The diffuse texture goes into the BaseColor slot, which is the slot
			// FillDefaultSpecularGlossinessMapsIfNecessary checks before adding its grey default.
			this.mTextureReader.TryReadTexture(specularGlossiness.DiffuseTexture, builder, GLPbrTextureSlotType.BaseColor);

			// diffuse color
			FillDiffuseFactor(specularGlossiness, builder);
		}

		public void FillSpecularGlossiness(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			this.mTextureReader.TryReadTexture(specularGlossiness.SpecularGlossinessTexture, builder, GLPbrTextureSlotType.SpecularGlossiness);

			FillSpecularGlossinessFactor(specularGlossiness, builder);
		}

		/// <summary>
		/// Call after the texture fills. A slot that already has a map keeps it, so only materials
		/// that lack a texture get the flat defaults.
		/// </summary>
		public void FillDefaultSpecularGlossinessMapsIfNecessary(GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			if (!builder.HasMapForSlot(GLPbrTextureSlotType.BaseColor))
			{
				builder.WithDiffuseMap(GLTexture2DFactory.CreateTextureWithColor(256, new Color4(0.8f, 0.8f, 0.8f, 1f)));
			}

			if (!builder.HasMapForSlot(GLPbrTextureSlotType.SpecularGlossiness))
			{
				// The byte overload of Color4 scales by 255, so each channel here is 55/255, about
				// 0.216, with full alpha.
				builder.WithMap(GLPbrTextureSlotType.SpecularGlossiness, GLTexture2DFactory.CreateTextureWithColor(256, new Color4((byte)55, (byte)55, (byte)55, (byte)255)));
			}
		}
		#endregion

		#region PbrMetallic roughness, used in all sections
		public void FillBaseColor(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			// A missing texture skips the reader entirely, but the factor below is still applied.
			if (metallicRoughness.BaseColorTexture != null)
			{
				this.mTextureReader.TryReadTexture(metallicRoughness.BaseColorTexture, builder, GLPbrTextureSlotType.BaseColor);
			}

			// Runs whether or not a texture was read, so a material can have a color factor
			// without a map.
			FillBaseColorFactor(metallicRoughness, builder);
		}

		public void FillMetallicRoughness(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (metallicRoughness.MetallicRoughnessTexture != null)
			{
				this.mTextureReader.TryReadTexture(metallicRoughness.MetallicRoughnessTexture, builder, GLPbrTextureSlotType.MetallicRoughness);
			}

			FillMetallicRoughnessFactors(metallicRoughness, builder);
		}

		/// <summary>
		/// Same rule as the specular-glossiness defaults: run after the fills, and only empty slots
		/// are filled.
		/// </summary>
		public void FillDefaultMetallicRoughnessMapsIfNecessary(GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (!builder.HasMapForSlot(GLPbrTextureSlotType.BaseColor))
			{
				builder.WithBaseColorMap(GLTexture2DFactory.CreateTextureWithColor(256, new Color4(0.8f, 0.8f, 0.8f, 1f)));
			}

			if (!builder.HasMapForSlot(GLPbrTextureSlotType.MetallicRoughness))
			{
				// glTF packs roughness into green and metalness into blue, so this default means
				// roughness 1 and metalness 1, leaving the factors to decide both values.
				builder.WithMetallicRoughnessMap(GLTexture2DFactory.CreateTextureWithColor(256, new Color4(0f, 1f, 1f, 1f)));
			}
		}
		#endregion

		#region Additional common texture fillings
		/// <summary>
		/// Only textures present in the metadata are read, in the order normal, occlusion,
		/// emissive. A slot left empty here gets no default from this class.
		/// </summary>
		public void FillCommonTextures(GltfMaterialMetadata materialMetadata, IGLPbrMaterialBuilder builder)
		{
			if (materialMetadata.NormalTexture != null)
			{
				FillNormalTexture(materialMetadata.NormalTexture, builder);
			}

			if (materialMetadata.OcclusionTexture != null)
			{
				FillOcclusionTexture(materialMetadata.OcclusionTexture, builder);
			}

			if (materialMetadata.EmissiveTexture != null)
			{
				FillEmissiveTexture(materialMetadata.EmissiveTexture, builder);
			}
		}

		public void FillNormalTexture(GltfMaterialNormalTextureInfo normalTexture, IGLPbrMaterialBuilder builder)
		{
			this.mTextureReader.TryReadTexture(normalTexture, builder, GLPbrTextureSlotType.Normal);
		}

		public void FillOcclusionTexture(GltfMaterialOcclusionTextureInfo occlusionTexture, IGLPbrMaterialBuilder builder)
		{
			this.mTextureReader.TryReadTexture(occlusionTexture, builder, GLPbrTextureSlotType.AmbientOcclusion);
		}

		public void FillEmissiveTexture(GltfTextureInfo emissiveTexture, IGLPbrMaterialBuilder builder)
		{
			this.mTextureReader.TryReadTexture(emissiveTexture, builder, GLPbrTextureSlotType.Emissive);
		}
		#endregion

		/// <summary>
		/// With no alpha mode in the metadata nothing is set. Otherwise a cutoff of zero or below
		/// becomes 0.5; for example 0 gives 0.5, while 0.3 stays 0.3.
		/// </summary>
		public void FillAlphaModeSettings(IMaterial result, GltfMaterialMetadata materialMetadata)
		{
			if (materialMetadata.AlphaMode != null)
			{
				var alphaModeSettings = new GltfMateriaAlphaModeSettings(materialMetadata.AlphaMode.Value, materialMetadata.AlphaCutoff > 0 ? materialMetadata.AlphaCutoff : 0.5f);
				result.SetAlphaModeSettings(alphaModeSettings);
			}
		}

		public void FillDoubleSidedAttribute(IMaterial result, GltfMaterialMetadata materialMetadata)
		{
			// Set every time, including false, so any earlier double-sided value on the material
			// is overwritten.
			result.SetIsDoubleSided(materialMetadata.DoubleSided);
		}

		#region Async texture filling
		#region PbrSpecular extension
		public async Task FillDiffuseColorAsync(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			// The texture read finishes before the factor is written, matching the order of the
			// synchronous FillDiffuseColor.
			await this.mTextureReader.TryReadTextureAsync(specularGlossiness.DiffuseTexture, builder, GLPbrTextureSlotType.BaseColor);
			FillDiffuseFactor(specularGlossiness, builder);
		}

		public async Task FillSpecularGlossinessAsync(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			await this.mTextureReader.TryReadTextureAsync(specularGlossiness.SpecularGlossinessTexture, builder, GLPbrTextureSlotType.SpecularGlossiness);
			FillSpecularGlossinessFactor(specularGlossiness, builder);
		}
		#endregion

		#region PbrMetallic roughness, used in all sections
		/// <summary>
		/// Mirrors FillBaseColor: the reader runs only for a present texture, and the factor is
		/// applied in either case.
		/// </summary>
		public async Task FillBaseColorAsync(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (metallicRoughness.BaseColorTexture != null)
			{
				await this.mTextureReader.TryReadTextureAsync(metallicRoughness.BaseColorTexture, builder, GLPbrTextureSlotType.BaseColor);
			}

			FillBaseColorFactor(metallicRoughness, builder);
		}

		public async Task FillMetallicRoughnessAsync(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (metallicRoughness.MetallicRoughnessTexture != null)
			{
				await this.mTextureReader.TryReadTextureAsync(metallicRoughness.MetallicRoughnessTexture, builder, GLPbrTextureSlotType.MetallicRoughness);
			}

			FillMetallicRoughnessFactors(metallicRoughness, builder);
		}
		#endregion

		#region Additional common texture fillings
		/// <summary>
		/// Each read is awaited before the next starts, so only one read at a time works on the
		/// builder.
		/// </summary>
		public async Task FillCommonTexturesAsync(GltfMaterialMetadata materialMetadata, IGLPbrMaterialBuilder builder)
		{
			if (materialMetadata.NormalTexture != null)
			{
				await this.FillNormalTextureAsync(materialMetadata.NormalTexture, builder);
			}

			if (materialMetadata.OcclusionTexture != null)
			{
				await this.FillOcclusionTextureAsync(materialMetadata.OcclusionTexture, builder);
			}

			if (materialMetadata.EmissiveTexture != null)
			{
				await this.FillEmissiveTextureAsync(materialMetadata.EmissiveTexture, builder);
			}
		}

		/// <summary>
		/// Returns the reader's task directly instead of awaiting it. An exception thrown
		/// synchronously by the reader therefore reaches the caller at once rather than through the
		/// task.
		/// </summary>
		public Task FillNormalTextureAsync(GltfMaterialNormalTextureInfo normalTexture, IGLPbrMaterialBuilder builder)
		{
			return mTextureReader.TryReadTextureAsync(normalTexture, builder, GLPbrTextureSlotType.Normal);
		}

		public Task FillOcclusionTextureAsync(GltfMaterialOcclusionTextureInfo occlusionTexture, IGLPbrMaterialBuilder builder)
		{
			return this.mTextureReader.TryReadTextureAsync(occlusionTexture, builder, GLPbrTextureSlotType.AmbientOcclusion);
		}

		public Task FillEmissiveTextureAsync(GltfTextureInfo emissiveTexture, IGLPbrMaterialBuilder builder)
		{
			return this.mTextureReader.TryReadTextureAsync(emissiveTexture, builder, GLPbrTextureSlotType.Emissive);
		}
		#endregion
		#endregion

		#region Keep all set of factors together for better understanding
		/// <summary>
		/// The factor array is read as four components, red, green, blue and alpha, at indices 0 to
		/// 3, so it needs at least four entries. A null factor leaves the builder's parameter
		/// unchanged.
		/// </summary>
		private static void FillDiffuseFactor(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			var diffuseFactor = specularGlossiness.DiffuseFactor;
			if (diffuseFactor != null)
			{
				var color = new Vector4(diffuseFactor[0], diffuseFactor[1], diffuseFactor[2], diffuseFactor[3]);
				builder.AdditionalMaterialParameters.SetDiffuseFactor(color);
			}
		}

		/// <summary>
		/// Specular and glossiness are handled independently. Specular takes three components from
		/// indices 0 to 2. Glossiness is a nullable scalar, and each is written only when present.
		/// </summary>
		private static void FillSpecularGlossinessFactor(GltfMaterialPbrSpecularGlossinessExtension specularGlossiness, GLPbrSpecularGlossinessMaterialBuilder builder)
		{
			var specularFactor = specularGlossiness.SpecularFactor;
			if (specularFactor != null)
			{
				var color = new Vector3(specularFactor[0], specularFactor[1], specularFactor[2]);
				builder.AdditionalMaterialParameters.SetSpecularFactor(color);
			}

			var glossinessFactor = specularGlossiness.GlossinessFactor;
			if(glossinessFactor != null)
			{
				builder.AdditionalMaterialParameters.SetGlossinessFactor(specularGlossiness.GlossinessFactor.Value);
			}
		}

		/// <summary>
		/// Unlike the specular-glossiness path, which has typed setters, this factor is stored
		/// under a string key. Whatever reads it must use the same key spelling.
		/// </summary>
		private static void FillBaseColorFactor(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (metallicRoughness.BaseColorFactor != null)
			{
				var color = metallicRoughness.BaseColorFactor;
				var colorFactor = new Vector4(color[0], color[1], color[2], color[3]);
				builder.AdditionalMaterialParameters.Add("BaseColorFactor", colorFactor, false);
			}
		}

		/// <summary>
		/// Roughness and metallic are added independently under their own string keys, exactly as
		/// spelled here. A factor missing from the metadata adds no parameter at all.
		/// </summary>
		private static void FillMetallicRoughnessFactors(GltfMaterialPbrMetallicRoughness metallicRoughness, GLPbrMetallicRoughnessMaterialBuilder builder)
		{
			if (metallicRoughness.RoughnessFactor != null)
			{
				var roughnessFactor = metallicRoughness.RoughnessFactor.Value;
				builder.AdditionalMaterialParameters.Add("RoughtnessFactor", roughnessFactor, false);
			}

			if (metallicRoughness.MetallicFactor != null)
			{
				var metallicFactor = metallicRoughness.MetallicFactor.Value;
				builder.AdditionalMaterialParameters.Add("MetallicFactor", metallicFactor, false);
			}
		}
		#endregion
	}
}
