/*
 * Pairs an asset path with preview settings; the empty ChangeRfaFilePreviewResponse carries no
 * data and is registered with ResponseReceivedMessageHandler.
 */
namespace Connecter.Components.Integration.Revit
{
    public class ChangeRfaFilePreview
    {
        public ChangeRfaFilePreview()
        {
        }

        public ChangeRfaFilePreview(string assetFullPath, PreviewsSettings previewsSettings)
        {
            this.AssetFullPath = assetFullPath;
            this.PreviewsSettings = previewsSettings;
        }

        public string AssetFullPath { get; set; }

        public PreviewsSettings PreviewsSettings { get; set; }
    }

    public class ChangeRfaFilePreviewResponse
    {
    }
}
