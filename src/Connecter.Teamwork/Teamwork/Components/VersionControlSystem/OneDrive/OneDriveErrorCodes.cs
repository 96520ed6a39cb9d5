/*
 * OneDrive API error code constant for an item not found.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    static class OneDriveErrorCodes
    {
        public const string ItemNotFound = "itemNotFound";
    }
}
