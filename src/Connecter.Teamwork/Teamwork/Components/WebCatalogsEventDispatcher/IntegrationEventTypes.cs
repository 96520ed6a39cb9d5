/*
 * Event type name constants for tag, asset, tagging and asset-preview changes; every value equals
 * its field name except TagMoved.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class IntegrationEventTypes
    {
        public const string TagAdded = "TagAdded";
        public const string TagNameChanged = "TagNameChanged";
        public const string TagRemoved = "TagRemoved";
        /// <summary>
        /// The value is "TagParentChanged", not "TagMoved", so code comparing event type strings
        /// must use this constant rather than the field name.
        /// </summary>
        public const string TagMoved = "TagParentChanged";

        public const string AssetCatalogued = "AssetCatalogued";
        public const string AssetUncatalogued = "AssetUncatalogued";
        public const string AssetFileNameChanged = "AssetFileNameChanged";
        public const string AssetDescriptionChanged = "AssetDescriptionChanged";

        public const string AssetsTagged = "AssetsTagged";
        public const string AssetsUntagged = "AssetsUntagged";

        public const string AssetPreviewsAdded = "AssetPreviewsAdded";
        public const string AssetPreviewsUpdated = "AssetPreviewsUpdated";
        public const string AssetPreviewsRemoved = "AssetPreviewsRemoved";
        public const string AssetPreviewsOrderingChanged = "AssetPreviewsOrderingChanged";
    }
}
