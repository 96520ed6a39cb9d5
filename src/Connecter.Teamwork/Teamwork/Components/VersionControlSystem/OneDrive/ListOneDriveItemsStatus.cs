/*
 * Result of listing OneDrive items; FolderNotFound marks a missing folder.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    enum ListOneDriveItemsStatus
    {
        Successfull,
        FolderNotFound
    }
}
