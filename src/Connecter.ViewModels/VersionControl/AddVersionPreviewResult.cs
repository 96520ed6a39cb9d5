/*
 * Pairs a file path with the preview status computed for adding it as a version; both values are
 * set only in the constructor.
 */
namespace Connecter.ViewModels.VersionControl
{
    internal class AddVersionPreviewResult
    {
        public Connecter.IO.FilePath FilePath { get; private set; }
        public AddVersionPreviewStatus Status { get; private set; }

        public AddVersionPreviewResult(Connecter.IO.FilePath filePath, AddVersionPreviewStatus status)
        {
            this.FilePath = filePath;
            this.Status = status;
        }
    }
}
