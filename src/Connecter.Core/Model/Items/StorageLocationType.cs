/*
 * Tells a storage location at a root folder apart from one in a subfolder.
 */
namespace Connecter.Model.Items
{
    public enum StorageLocationType
    {
        RootFolder,
        Subfolder
    }
}
