/*
 * Clearcoat checks for a material and for the root's required and used lists, plus typed reading
 * of the material's clearcoat entry as GltfKhrMaterialsClearcoatExtension.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    static class GltfMetadataKhrMaterialsClearcoatExtensions
    {
        public static bool HasKhrMaterialsClearcoatExtension(this GltfMaterialMetadata materialMetadata)
        {
            return materialMetadata.HasExtension("KHR_materials_clearcoat");
        }

        public static bool RequiresKhrMaterialsClearcoatExtension(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.RequiresExtension("KHR_materials_clearcoat");
        }

        public static bool IsKhrMaterialsClearcoatExtensionUsed(this GltfMetadata gltfMetadata)
        {
            return gltfMetadata.IsExtensionUsed("KHR_materials_clearcoat");
        }

        /// <summary>
        /// The same extension key is written out in all four methods, so any change to it must
        /// touch each one. HasKhrMaterialsClearcoatExtension tests for the entry without reading it
        /// into the typed class.
        /// </summary>
        public static GltfKhrMaterialsClearcoatExtension GetKhrMaterialsClearcoatExtension(this GltfMaterialMetadata materialMetadata)
        {
            return materialMetadata.GetExtension<GltfKhrMaterialsClearcoatExtension>("KHR_materials_clearcoat");
        }
    }
}
