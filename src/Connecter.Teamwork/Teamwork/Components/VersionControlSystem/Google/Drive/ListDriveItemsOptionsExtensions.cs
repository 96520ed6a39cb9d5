/*
 * Lets callers check whether list options ask for trashed items, by testing the
 * IncludeDeletedItems flag.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal static class ListDriveItemsOptionsExtensions
    {
        public static bool IncludeTrashedItems( this ListDriveItemsOptions options ) =>
            options.HasFlag( ListDriveItemsOptions.IncludeDeletedItems );
    }
}
