namespace Connecter
{
    /// <summary>
    /// Extension identifiers as the glTF format spells them; they must match exactly, case
    /// included.
    /// </summary>
    public static class GltfExtensionNames
    {
        public const string KhrMaterialsUnlit = "KHR_materials_unlit";
        public const string KhrMeshQuantization = "KHR_mesh_quantization";
        public const string KhrTextureTransform = "KHR_texture_transform";
        public const string KhrMaterialsClearcoat = "KHR_materials_clearcoat";
        public const string KhrDracoMeshCompression = "KHR_draco_mesh_compression";
        public const string KhrMaterialsPbrSpecularGlossiness = "KHR_materials_pbrSpecularGlossiness";
    }
}
