/*
 * Specular-glossiness checks: presence on a material, presence in the root's required and used
 * lists, and typed reading of the material's entry.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfMetadataKhrMaterialsPbrSpecularGlossinessExtensions
    {
        public static bool HasKhrMaterialsPbrSpecularGlossinessExtension(this GltfMaterialMetadata materialMetadata)
        {
            return materialMetadata.HasExtension("KHR_materials_pbrSpecularGlossiness");
        }

        public static bool RequiresKhrMaterialsPbrSpecularGlossinessExtension(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.RequiresExtension("KHR_materials_pbrSpecularGlossiness");
        }

        public static bool IsKhrMaterialsPbrSpecularGlossinessExtensionUsed(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.IsExtensionUsed("KHR_materials_pbrSpecularGlossiness");
        }

        /// <summary>
        /// Reads the material's KHR_materials_pbrSpecularGlossiness entry as
        /// GltfMaterialPbrSpecularGlossinessExtension. In that class, a null glossiness or null
        /// arrays mark fields the JSON omitted.
        /// </summary>
        public static GltfMaterialPbrSpecularGlossinessExtension GetKhrMaterialsPbrSpecularGlossinessExtension(this GltfMaterialMetadata materialMetadata)
        {
            return materialMetadata.GetExtension<GltfMaterialPbrSpecularGlossinessExtension>("KHR_materials_pbrSpecularGlossiness");
        }
    }
}
