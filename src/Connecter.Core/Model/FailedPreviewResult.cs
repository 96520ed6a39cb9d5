/*
 * Pairs the path of a preview that could not be added with the status that explains why.
 */
namespace Connecter.Model
{
    public class FailedPreviewResult
    {
        public IO.FilePath PreviewPath { get; private set; }
        public ImageFailedStatus Status { get; private set; }

        public FailedPreviewResult(IO.FilePath previewPath, ImageFailedStatus status)
        {
            PreviewPath = previewPath;
            Status = status;
        }
    }
}
