/*
 * Kinds of source a material can be loaded from; None is the default value.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum MaterialSourceType
    {
        None,
        FilePath,
        DirectoryPath,
        TextureFilePaths,
        ArchiveEntriesList
    }
}
