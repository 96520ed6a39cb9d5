/*
 * Reusable description text for uploads to Web Catalog storage.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class ActionMessages
    {
        public const string UploadingData = "uploading data to Web Catalog storage";
    }
}
