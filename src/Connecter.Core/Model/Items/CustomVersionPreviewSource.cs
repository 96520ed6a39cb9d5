using Connecter.IO;

namespace Connecter.Model.Items
{
    /// <summary>
    /// A preview chosen by the user for a new version: its file name, image and thumbnail data.
    /// </summary>
    public sealed class CustomVersionPreviewSource
    {
        public FileName PreviewFileName { get; private set; }

        public byte[] ImageData { get; private set; }

        public VersionPreviewThumbnailData ThumbnailData { get; private set; }

        public CustomVersionPreviewSource(FileName previewFileName, byte[] imageData, VersionPreviewThumbnailData thumbnailData)
        {
            PreviewFileName = previewFileName;
            ImageData = imageData;
            ThumbnailData = thumbnailData;
        }
    }
}
