/*
 * Where an image lives: linked from the file system, or stored in the workspace.
 */
namespace Connecter
{
    public enum ImageStorageType
    {
        LinkedFromFS,
        StoredInWorkspace
    }
}
