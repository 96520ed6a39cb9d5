/*
 * Entity type names as string constants: tags, assets, and an asset's native or custom previews.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class EntityTypes
    {
        public const string Tag = "Tag";
        public const string Asset = "Asset";
        public const string AssetNativePreview = "AssetNativePreview";
        public const string AssetCustomPreview = "AssetCustomPreview";
    }
}
