/*
 * Typed accessors for glTF material values kept as string-keyed entries in a material's
 * AdditionalParameters. Each getter falls back to a default when the key is missing: 1 for
 * factors, false for double-sided, and null for alpha and clearcoat settings. The diffuse,
 * specular and glossiness getters delegate to ParameterSetExtensions, so both classes share those
 * keys.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using Sybelio.Graphics;
	using Sybelio.OpenGL.PBR;
	using OpenTK;

	internal static class IMaterialExtensions
	{
		public static bool HasBlendAlphaMode(this IMaterial material)
		{
			GltfMateriaAlphaModeSettings settings = material.AlphaModeSettings();
			// A material with no alpha settings counts as not blending.
			return settings != null && settings.AlphaMode == GltfMaterialAlphaMode.BLEND;
		}

		public static Vector4 BaseColorFactor(this IMaterial material)
		{
			// new Vector4(1.0f) sets all four components to 1, giving (1, 1, 1, 1) when no factor
			// was stored.
			return material.AdditionalParameters.TryGet<Vector4>("BaseColorFactor", new Vector4(1.0f));
		}

		public static float MetallicFactor(this IMaterial material)
		{
			return material.AdditionalParameters.TryGet<float>("MetallicFactor", 1.0f);
		}

		public static float RoughtnessFactor(this IMaterial material)
		{
			// The key string is read exactly as spelled here, so anything that stores this factor
			// must use the same spelling.
			return material.AdditionalParameters.TryGet<float>("RoughtnessFactor", 1.0f);
		}

		public static Vector4 DiffuseFactor(this IMaterial material)
		{
			return material.AdditionalParameters.DiffuseFactor();
		}

		public static Vector3 SpecularFactor(this IMaterial material)
		{
			return material.AdditionalParameters.SpecularFactor();
		}

		public static float GlossinessFactor(this IMaterial material)
		{
			return material.AdditionalParameters.GlossinessFactor();
		}

		public static bool IsDoubleSided(this IMaterial material)
		{
			return material.AdditionalParameters.TryGet<bool>("IsDoubleSided", false);
		}

		public static void SetIsDoubleSided(this IMaterial material, bool isDoubleSided)
		{
			material.AdditionalParameters.Add("IsDoubleSided", isDoubleSided);
		}

		public static GltfMateriaAlphaModeSettings AlphaModeSettings(this IMaterial material)
		{
			// Returns null when no settings were stored, so callers must check before reading
			// AlphaMode or AlphaCutoff.
			return material.AdditionalParameters.TryGet<GltfMateriaAlphaModeSettings>("AlphaModeSettings", null);
		}

		public static void SetAlphaModeSettings(this IMaterial material, GltfMateriaAlphaModeSettings settings)
		{
			material.AdditionalParameters.Add("AlphaModeSettings", settings);
		}

		public static GltfMaterialClearCoatSettings ClearCoatSettings(this IGLPbrMetallicRoughnessMaterial material)
		{
			// Applies only to metallic-roughness materials and returns null when none were
			// attached.
			return material.AdditionalParameters.TryGet<GltfMaterialClearCoatSettings>("ClearCoatSettings", null);
		}

		public static void SetClearCoatSettings(this IGLPbrMetallicRoughnessMaterial material, GltfMaterialClearCoatSettings settings)
		{
			material.AdditionalParameters.Add("ClearCoatSettings", settings, true);
		}
	}
}
