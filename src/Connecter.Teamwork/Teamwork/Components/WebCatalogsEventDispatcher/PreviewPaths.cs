namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Where one preview's files lie in a web catalog storage: its folder, and the thumbnail,
    /// full-size image and metadata.json in it.
    /// </summary>
    internal class PreviewPaths
    {
        public string PreviewFolderPath { get; private set; }
        public string ThumbnailPath { get; private set; }
        public string FullSizePath { get; private set; }
        public string MetadataFilePath { get; private set; }

        public PreviewPaths(string previewFolderPath, string thumbnailPath, string fullSizePath, string metadataFilePath)
        {
            PreviewFolderPath = previewFolderPath;
            ThumbnailPath = thumbnailPath;
            FullSizePath = fullSizePath;
            MetadataFilePath = metadataFilePath;
        }
    }
}
