/*
 * Lock name constants for image syncing and events dispatch locks.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class LockTypes
    {
        public const string ImagesSync = "AssetPreviewImagesSync";
        public const string EventsDispatch = "WebCatalogsEventsDispatch";
    }
}
