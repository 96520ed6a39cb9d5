/*
 * Bit-valued listing options; None is zero, IncludeDeletedItems is 1.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    enum ListDriveItemsOptions
    {
        None,
        IncludeDeletedItems = 1 << 0,
    }
}
