using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
    /// <summary>
    /// Written from its only user, AddImagePreviewsToItemAction: the outcome of one image the
    /// action tried to add as a preview. A failure keeps the image path and why; a success keeps
    /// the stored preview. Only failures go into the action's result.
    /// </summary>
    internal class ImagePreviewAddResult
    {
        public FilePath PreviewPath { get; private set; }
        public ImageFailedStatus Status { get; private set; }
        public PreviewEntity Preview { get; private set; }

        public bool HasFailed { get { return Preview == null; } }

        public static ImagePreviewAddResult FailedFor(FilePath previewPath, ImageFailedStatus status)
        {
            return new ImagePreviewAddResult { PreviewPath = previewPath, Status = status };
        }

        public static ImagePreviewAddResult SuccessfulFor(PreviewEntity preview)
        {
            return new ImagePreviewAddResult { Preview = preview };
        }

        public FailedPreviewResult ToFailedResult()
        {
            return new FailedPreviewResult(PreviewPath, Status);
        }
    }
}
