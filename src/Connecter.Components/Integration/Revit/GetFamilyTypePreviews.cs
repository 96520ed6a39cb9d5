/*
 * Request for one family's type previews, holding the family name, asset path, output directory
 * and preview settings, all set together by the four-argument constructor.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyTypePreviews
    {
        public GetFamilyTypePreviews()
        {
        }

        public GetFamilyTypePreviews(
            string familyName,
            string assetFullPath,
            string previewsDirectoryFullPath,
            PreviewsSettings settings)
        {
            this.FamilyName = familyName;
            this.AssetFullPath = assetFullPath;
            this.PreviewsDirectoryFullPath = previewsDirectoryFullPath;
            this.Settings = settings;
        }

        public string FamilyName { get; set; }

        public string AssetFullPath { get; set; }

        public string PreviewsDirectoryFullPath { get; set; }

        /// <summary>
        /// Stored as passed, so null is not replaced by default PreviewsSettings.
        /// </summary>
        public PreviewsSettings Settings { get; set; }
    }
}
