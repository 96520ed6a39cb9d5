/*
 * Data-set key name; nameof makes its value equal its field name.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class SendingItemsStepDataSetKeys
    {
        public const string LastAssetID = nameof(LastAssetID);
    }
}
