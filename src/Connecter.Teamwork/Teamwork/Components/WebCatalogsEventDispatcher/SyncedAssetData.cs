/*
 * Pairs an asset item with its processed data so both are passed around as one object.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class SyncedAssetData
    {
        public IBaseItem Asset { get; private set; }
        public ProcessedAssetData AssetData { get; private set; }

        /// <summary>
        /// Private setters make this the only place both values are assigned.
        /// </summary>
        public SyncedAssetData(IBaseItem asset, ProcessedAssetData assetData)
        {
            Asset = asset;
            AssetData = assetData;
        }
    }
}
