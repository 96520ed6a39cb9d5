/*
 * Options and outcome statuses for glTF loading: a flag to skip materials, metadata read results,
 * and scene load results that also cover UnsupportedExtension.
 */
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal enum GltfSceneLoadOptions
    {
        None,
        SkipMaterial
    }
    
    public enum ReadGltfMetadataStatus
    {
        Successul,
        InvalidFormat,
        UnsupportedVersion,
    }

    internal enum GltfSceneLoadStatus
    {
        Successful,
        InvalidFormat,
        UnsupportedVersion,
        UnsupportedExtension,
    }
}
