/*
 * Contract for opening the multi-image viewer on a multiple-files source, with a minimum and
 * maximum image count; the error codes include too few images.
 */
namespace Connecter.Components.MultiImageViewer
{
    public interface IMultiImageViewerPresenterService : IPreviewToolPresenterService
    {
        int MinImagesCount { get; }

        int MaxImagesCount { get; }

        bool CanShow(Connecter.IO.FileExtension format);

        OpenMultiImageViewerResult Show(Connecter.Model.MultipleFilesContentSource source);
    }

    public enum OpenMultiImageViewerErrorCodes
    {
        None,
        LessThanMinImages
    }
}
