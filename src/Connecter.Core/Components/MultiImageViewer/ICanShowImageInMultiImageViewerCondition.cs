/*
 * Predicate that decides whether a file extension can be shown in the multi-image viewer.
 */
namespace Connecter.Components.MultiImageViewer
{
    public interface ICanShowImageInMultiImageViewerCondition
    {
        bool CanShow(Connecter.IO.FileExtension format);
    }
}
