/*
 * MIME type strings Google Drive uses for files and folders, as constants.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    static class GoogleDriveMimeTypes
    {
        public const string File = "application/vnd.google-apps.file";
        public const string Folder = "application/vnd.google-apps.folder";
    }
}
