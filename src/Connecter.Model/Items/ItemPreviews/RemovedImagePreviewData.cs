/*
 * Immutable pair of paths for one removed image preview: the preview file's own path and a saved
 * preview file to restore from; only the constructor sets them.
 */
using Connecter.IO;

namespace Connecter.Model.Items.ItemPreviews
{
    internal class RemovedImagePreviewData
    {
        public FilePath PreviewFilePath { get; private set; }

        public FilePath SavedPreviewFileToRestoreIfMissingFilePath { get; private set; }

        public RemovedImagePreviewData(FilePath previewFilePath,
            FilePath savedPreviewFileToRestoreIfMissingFilePath)
        {
            PreviewFilePath = previewFilePath;
            SavedPreviewFileToRestoreIfMissingFilePath = savedPreviewFileToRestoreIfMissingFilePath;
        }
    }
}
