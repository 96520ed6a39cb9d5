/*
 * Root of the parsed glTF document. Its arrays are the targets of the integer references
 * elsewhere: a primitive's Indices and an accessor's BufferView index Accessors and BufferViews,
 * and a view's Buffer indexes Buffers, as GltfFileReader resolves them. ExtensionsRequired and
 * ExtensionsUsed list extension names.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfMetadata : GltfMetadataBase
    {
        public GltfAssetMetadata Asset { get; set; }
        public GltfSceneMetadata[] Scenes { get; set; }
        public GltfNodeMetadata[] Nodes { get; set; }
        public GltfMeshMetadata[] Meshes { get; set; }
        public GltfSkinMetadata[] Skins { get; set; }
        public GltfAccessorMetadata[] Accessors { get; set; }
        public GltfBufferMetadata[] Buffers { get; set; }
        public GltfBufferViewMetadata[] BufferViews { get; set; }
        public GltfImageMetadata[] Images {get; set;}
        public GltfSamplerMetadata[] Samplers { get; set; }
        public GltfMaterialMetadata[] Materials { get; set; }
        public GltfTextureMetadata[] Textures { get; set; }
        public GltfAnimationMetadata[] Animations { get; set; }
        public string[] ExtensionsRequired { get; set; }
        public string[] ExtensionsUsed { get; set; }
    }
}
