/*
 * Turns listing option flags into boolean checks.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    static class ListDropboxItemOptionsExtensions
    {
        public static bool IncludeDeletedItems(this ListDropboxItemOptions options)
        {
            // HasFlag is true whenever this bit is set, even if other flags are combined with it.
            return options.HasFlag(ListDropboxItemOptions.IncludeDeletedItems);
        }

        public static bool GetFilesOnly(this ListDropboxItemOptions options)
        {
            return options.HasFlag(ListDropboxItemOptions.GetFilesOnly);
        }
    }
}
