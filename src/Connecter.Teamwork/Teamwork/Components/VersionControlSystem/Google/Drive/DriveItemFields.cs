/*
 * Google Drive API field names kept as constants, so requests can name item properties without
 * repeating string literals.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.Drive
{
    static class DriveItemFields
    {
        public const string driveId = "driveId";
        public const string teamDriveId = "teamDriveId";
        public const string id = "id";
        public const string kind = "kind";
        public const string name = "name";
        public const string mimeType = "mimeType";
        public const string trashed = "trashed";
        public const string explicitlyTrashed = "explicitlyTrashed";
        /// <summary>
        /// Unlike the neighbouring constants these two fields have PascalCase names, yet their
        /// values are still the camelCase API field names.
        /// </summary>
        public const string WebViewLink = "webViewLink";
        public const string WebContentLink = "webContentLink";
        public const string createdTime = "createdTime";
        public const string size = "size";
    }
}
