/*
 * Result of a native preview upload; Skipped is zero, the default.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum NativePreviewUploadStatus
    {
        Skipped,
        Failed,
        Successful
    }
}
