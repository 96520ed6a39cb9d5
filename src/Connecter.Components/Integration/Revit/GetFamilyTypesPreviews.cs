/*
 * Request for previews of all types in one asset, with the same fields as GetFamilyTypePreviews
 * except FamilyName.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyTypesPreviews
    {
        public GetFamilyTypesPreviews()
        {
        }

        public GetFamilyTypesPreviews(
                string assetFullPath,
                string previewsDirectoryFullPath,
                PreviewsSettings settings)
        {
            this.AssetFullPath = assetFullPath;
            this.PreviewsDirectoryFullPath = previewsDirectoryFullPath;
            this.Settings = settings;
        }

        public string AssetFullPath { get; set; }

        public string PreviewsDirectoryFullPath { get; set; }

        /// <summary>
        /// Stored as passed; the parameterless constructor leaves it and both paths null.
        /// </summary>
        public PreviewsSettings Settings { get; set; }
    }
}
