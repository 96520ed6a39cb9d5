/*
 * Records, for one removed preview, its file path and a second path named for a saved copy of that
 * file; both are set once at construction.
 */
namespace Connecter.Model.Items
{
    using Connecter.IO;

    internal class RemovedImagePreviewData
    {
        public FilePath PreviewFilePath { get; private set; }
        public FilePath SavedPreviewFileToRestoreIfMissingFilePath { get; private set; }

        public RemovedImagePreviewData(FilePath previewFilePath, FilePath savedPreviewFileToRestoreIfMissingFilePath)
        {
            this.PreviewFilePath = previewFilePath;
            this.SavedPreviewFileToRestoreIfMissingFilePath = savedPreviewFileToRestoreIfMissingFilePath;
        }
    }
}
