/*
 * Says whether a scene is loaded from a file path or from bytes.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal enum AssimpSceneSourceType
    {
        FilePath,
        Bytes
    }
}
