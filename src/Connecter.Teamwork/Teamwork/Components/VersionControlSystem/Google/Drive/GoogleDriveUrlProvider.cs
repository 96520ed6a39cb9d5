/*
 * Builds Google Drive v3 REST URLs by appending a file ID, and optionally a sub-resource, to
 * either the metadata base or the upload base. IDs are inserted exactly as given, with no
 * escaping.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    internal class GoogleDriveUrlProvider
    {
        private const string BaseUrl   = "https://www.googleapis.com/drive/v3/files";
        private const string UploadUrl = "https://www.googleapis.com/upload/drive/v3/files";

        public string GetFilesUrl() => BaseUrl;
        public string GetFileUrl( string fileID ) => $"{BaseUrl}/{fileID}";
        public string GetFileUploadUrl() => UploadUrl;
        public string GetFileUploadUrl( string fileID ) => $"{UploadUrl}/{fileID}";
        public string GetFilePermissionsUrl( string fileID ) => $"{BaseUrl}/{fileID}/permissions";
        internal string GetCopyFileUrl( string fileID ) => $"{BaseUrl}/{fileID}/copy";
    }
}
