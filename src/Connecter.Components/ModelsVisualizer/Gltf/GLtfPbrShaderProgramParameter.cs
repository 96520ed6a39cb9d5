/*
 * String names for glTF PBR shader program parameters: texture maps, per-map texture coordinate
 * channel and transform names, material factors, alpha mode, double-sidedness and clear coat.
 * Values are camelCase literals, unlike the PascalCase member names, and no two constants in the
 * class share a value.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class GLtfPbrShaderProgramParameter
    {
        #region Texture maps
        /// <summary>
        /// Only the emissive and metallic-roughness maps are named here; albedo, normal and ambient
        /// occlusion map names exist in PbrShaderProgramParameters instead.
        /// </summary>
        public const string EmissiveMap = "emissiveMap";
        public const string MetallicRoughnessMap = "metallicRoughnessMap";
        #endregion

        #region Texture coordinate channels
        /// <summary>
        /// One channel name per map; the same five maps appear again in the transform region below,
        /// listed in a different order.
        /// </summary>
        public const string AlbedoTexCoordsChannel = "albedoTexCoordsChannel";
        public const string NormalTexCoordsChannel = "normalTexCoordsChannel";
        public const string AoTexCoordsChannel = "aoTexCoordsChannel";
        public const string EmissiveTexCoordsChannel = "emissiveTexCoordsChannel";
        public const string MetallicRoughnessTexCoordsChannel = "metallicRoughnessTexCoordsChannel";
        #endregion

        #region Tex coords transform
        public const string AlbedoTexCoordsTransform = "albedoTexCoordsTransform";
        public const string NormalTexCoordsTransform = "normalTexCoordsTransform";
        public const string MetallicRoughnessTexCoordsTransform = "metallicRoughnessTexCoordsTransform";
        public const string AoTexCoordsTransform = "aoTexCoordsTransform";
        public const string EmissiveTexCoordsTransform = "emissiveTexCoordsTransform";
        #endregion

        #region Material parameters
        /// <summary>
        /// These differ in case or spelling from AdditionalMaterialParameters, e.g.
        /// "metallicFactor" here against "MetallicFactor" there and "roughnessFactor" against
        /// "RoughtnessFactor", so the two key sets cannot be swapped for each other.
        /// </summary>
        public const string MetallicFactor = "metallicFactor";
        public const string BaseColorFactor = "baseColorFactor";
        public const string RoughnessFactor = "roughnessFactor";

        public const string SpecularFactor = "specularFactor";
        public const string GlossinessFactor = "glossinessFactor";

        public const string HasTexCoords = "hasTexCoords";
        #endregion

        #region Alpha mode
        /// <summary>
        /// Alpha mode needs three names: a presence flag, the mode itself and a cutoff value.
        /// </summary>
        public const string HasAlphaMode = "hasAlphaMode";
        public const string AlphaMode = "alphaMode";
        public const string AlphaCutoff = "alphaCutoff";
        #endregion

        #region IsDoubleSided material
        public const string IsMaterialDoubleSided = "isMaterialDoubleSided";
        #endregion
        
        #region Clear coat
        /// <summary>
        /// Clear coat has two presence flags, three maps that each get a channel and a transform
        /// name in the nested regions, and two scalar factors.
        /// </summary>
        public const string HasClearcoat = "hasClearcoat";
        public const string HasClearcoatNormalTexture = "hasClearcoatNormalTexture";
        public const string ClearcoatMap = "clearcoatMap";
        public const string ClearcoatRoughnessMap = "clearcoatRoughnessMap";
        public const string ClearcoatNormalMap = "clearcoatNormalMap";
        #region Clear coat tex coords channels
        public const string ClearcoatMapTexCoordsChannel = "clearcoatMapTexCoordsChannel";
        public const string ClearcoatNormalMapTexCoordsChannel = "clearcoatNormalMapTexCoordsChannel";
        public const string ClearcoatRoughnessMapTexCoordsChannel = "clearcoatRoughnessMapTexCoordsChannel";
        #endregion
        #region Clear coat tex coords transform
        public const string ClearcoatMapTexCoordsTransform = "clearcoatMapTexCoordsTransform";
        public const string ClearcoatNormalMapTexCoordsTransform = "clearcoatNormalMapTexCoordsTransform";
        public const string ClearcoatRoughnessMapTexCoordsTransform = "clearcoatRoughnessMapTexCoordsTransform";
        #endregion
        public const string ClearcoatFactor = "clearcoatFactor";
        public const string ClearcoatRoughnessFactor = "clearcoatRoughnessFactor";
        #endregion
    }
}
