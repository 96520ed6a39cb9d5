/*
 * Outcome of looking up a Drive item: found, or not found.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    enum GetDriveItemStatus
    {
        Successful,
        NotFound
    }
}
