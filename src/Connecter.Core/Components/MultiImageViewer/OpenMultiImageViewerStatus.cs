/*
 * Whether opening the multi-image viewer succeeded; Success is the default value.
 */
namespace Connecter.Components.MultiImageViewer
{
    public enum OpenMultiImageViewerStatus
    {
        Success,
        NotOpened
    }
}
