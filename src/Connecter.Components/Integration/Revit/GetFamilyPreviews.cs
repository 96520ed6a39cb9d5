namespace Connecter.Components.Integration.Revit
{
    public class GetFamilyPreviews
    {
        public GetFamilyPreviews()
        {
        }

        public GetFamilyPreviews(string assetFullPath, string previewsDirectoryFullPath, PreviewsSettings settings)
        {
            this.AssetFullPath = assetFullPath;
            this.PreviewsDirectoryFullPath = previewsDirectoryFullPath;
            this.Settings = settings;
        }

        /// <summary>
        /// Gets or sets the revit asset's full path.
        /// </summary>
        public string AssetFullPath { get; set; }

        /// <summary>
        /// Gets or sets the previews directory full path.
        /// </summary>
        public string PreviewsDirectoryFullPath { get; set; }

        /// <summary>
        /// Settings is stored as given. A null value is not replaced by the PreviewsSettings
        /// defaults, so callers must pass settings explicitly.
        /// </summary>
        public PreviewsSettings Settings { get; set; }
    }
}
