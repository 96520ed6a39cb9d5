/*
 * Bit-valued options; IncludeDeletedItems (1) and GetFilesOnly (2) combine to 3.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
    enum ListDropboxItemOptions
    {
        None,
        IncludeDeletedItems = 1 << 0,
        GetFilesOnly = 1 << 1,
    }
}
