/*
 * Classifies a texture path as absent, embedded, or an external file.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal enum AssimpTexturePathPath
    {
        None,
        Embedded,
        ExternalFile
    }
}
