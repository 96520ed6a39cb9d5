/*
 * Preview handling choice: sync changed only, reupload all, or delete stored.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum ProgressPreviewsAction
    {
        SyncChangedPreviewsOnly,
        ReuploadAllPreviews,
        DeleteStoredPreviews
    }
}
