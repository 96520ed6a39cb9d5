/*
 * Operation name constant; its value equals its field name.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class OperationNames
    {
        public const string UploadingAssetPreview = "UploadingAssetPreview";
    }
}
