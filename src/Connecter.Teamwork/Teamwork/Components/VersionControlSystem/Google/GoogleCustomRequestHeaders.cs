/*
 * Custom HTTP header names for Google upload requests, kept as constants to avoid misspelled
 * literals.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google
{
    static class GoogleCustomRequestHeaders
    {
        public const string XGuploaderNo308 = "X-Guploader-No-308";
        public const string XUploadContentType = "X-Upload-Content-Type";
        public const string XUploadContentLength = "X-Upload-Content-Length";
    }
}
