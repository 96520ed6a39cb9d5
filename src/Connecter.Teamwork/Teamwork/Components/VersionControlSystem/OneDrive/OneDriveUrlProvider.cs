/*
 * Builds Microsoft Graph URLs for OneDrive items. Items are addressed either by path under the
 * app's special root folder or by item ID in the signed-in user's drive. Every path-based URL goes
 * through GetFullItemUrl, and the other path methods append a colon-prefixed action to it.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    static class OneDriveUrlProvider
    {
        const string GraphBaseURL = "https://graph.microsoft.com/v1.0";
        const string AppFolderRootUrl = "https://graph.microsoft.com/v1.0/drive/special/approot:";

        public static string GetFullItemUrl(WebResourcePath path)
        {
            // A null or empty path addresses the app root itself, so this returns the root's
            // children-listing URL.
            if (path.IsNullOrEmpty())
            {
                return $"{AppFolderRootUrl}/:/children";
            }
            else
            {
                // When the path already starts with a slash, no slash is added, so it is not
                // doubled after "approot:".
                if (path.FullPath[0] == '/')
                    return $"{AppFolderRootUrl}{path}";
                return $"{AppFolderRootUrl}/{path}";
            }
        }
        public static string GetContentUploadUrl(WebResourcePath path)
        {
            // The colon closes Graph's path segment before the action name.
            return $"{GetFullItemUrl(path)}:/content";
        }
        public static string GetContentDownloadUrl(WebResourcePath path)
        {
            return $"{GetFullItemUrl(path)}:/content";
        }
        public static string GetCreateLinkUrl(string itemID)
        {
            return $"{GraphBaseURL}/me/drive/items/{itemID}/createLink";
        }
        public static string GetCreateCopyFileUrl(string itemID)
        {
            return $"{GraphBaseURL}/me/drive/items/{itemID}/copy";
        }
        public static string GetFolderChildrenUrl(string itemID)
        {
            return $"{GraphBaseURL}/me/drive/items/{itemID}/children";
        }
        public static string GetStartUploadSessionLUrl(WebResourcePath path)
        {
            return $"{GetFullItemUrl(path)}:/createUploadSession";
        }
    }
}
