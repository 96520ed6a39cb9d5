/*
 * Data-set key whose value equals its field name via nameof.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class SyncFromEventsStepDataSetKeys
    {
        public const string ProcessedAssetDataList = nameof(ProcessedAssetDataList);
    }
}
