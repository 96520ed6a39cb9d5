namespace Connecter.Components.ModelsVisualizer.Gltf
{
    /// <summary>
    /// The glTF major versions a read result reports (ReadGltfMetadataResult.GltfVersion); 0 when
    /// the version could not be told.
    /// </summary>
    internal static class GltfMetadataVersion
    {
        public const int Unknown = 0;
        public const int v1 = 1;
        public const int v2 = 2;
    }
}
