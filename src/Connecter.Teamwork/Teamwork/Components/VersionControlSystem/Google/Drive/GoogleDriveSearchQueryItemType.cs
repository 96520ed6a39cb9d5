/*
 * Search filter for Drive queries: all items, files only, or folders only.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    enum GoogleDriveSearchQueryItemType
    {
        All,
        Files,
        Folders
    }
}
