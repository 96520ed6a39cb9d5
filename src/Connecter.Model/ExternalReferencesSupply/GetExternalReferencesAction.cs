/*
 * Collects the external references of an item's file into a shared list of supply results. It
 * follows each reference one level further when the referenced file's extension can itself be
 * read. ExecuteAsync starts at depth 0. FindReferencesForItemAsync reads and analyses the file's
 * assets and passes each resolved path to ProcessExternalReferenceAsync, which records a result
 * and may recurse with depth plus one. The params object carries the root item, the result list
 * that is filled in place, and the cancellation token given to each asset call.
 */
namespace Connecter.Model.ExternalReferencesSupply {
    using Connecter.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class GetExternalReferencesAction {
        private readonly IItemsManager mItemsManager;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly GetExternalReferencesActionParams mParams;

        public GetExternalReferencesAction(IItemsManager itemsManager,
            IMaxAssetsManager maxAssetsManager,
            GetExternalReferencesActionParams prms) {

            this.mItemsManager = itemsManager;
            this.mMaxAssetsManager = maxAssetsManager;
            this.mParams = prms;
        }

        public async Task ExecuteAsync() {
            // At depth 0 assignReferencingItem is false, so the root item is never added as a
            // referencing item.
            await this.FindReferencesForItemAsync(this.mParams.Item, 0, false);
        }

        private async Task FindReferencesForItemAsync(BusinessObjects.IBaseItem referencingItem, int depth, bool assignReferencingItem) {
            // get refs
            const int MAX_DEPTH = 1;

            // With MAX_DEPTH 1, the root (depth 0) and its direct references (depth 1) are
            // scanned. A reference found at depth 1 is still recorded, but the call for it at
            // depth 2 returns here at once.
            if (depth > MAX_DEPTH) {
                return;
            }

            var getAssetsResult = await this.mMaxAssetsManager.GetAssetsFromFileAsync(referencingItem.FilePath, this.mParams.Cancellation).ConfigureAwait(false);

            // If the read fails, this item simply contributes no results and no error is recorded.
            if (getAssetsResult.IsSuccessful) {
                var analyzeResult = await this.mMaxAssetsManager.AnalyzeMaxAssetsAsync(getAssetsResult.MaxAssets.AssetsMetadata, this.mParams.Cancellation).ConfigureAwait(false);

                foreach (var maxAssetMetadataInfo in analyzeResult.MaxAssetMetadataInfoList) {
                    var externalReferenceFilePath = maxAssetMetadataInfo.GetFilePathBasedOnSearchRules();

                    // References whose path the search rules cannot resolve are skipped.
                    if (externalReferenceFilePath.IsNotNullOrEmpty()) {
                        // process file
                        await this.ProcessExternalReferenceAsync(referencingItem, externalReferenceFilePath, maxAssetMetadataInfo, depth, assignReferencingItem).ConfigureAwait(false);
                    }
                }
            }
        }

        private async Task ProcessExternalReferenceAsync(BusinessObjects.IBaseItem referencingItem,
            FilePath externalReferenceFilePath,
            MaxAssetMetadataInfo assetMetadataInfo,
            int depth,
            bool assignReferencingItem) {

            var externalReferenceItem = await this.mItemsManager.GetItemForAsync(externalReferenceFilePath).ConfigureAwait(false);

            // The reference type comes from this metadata entry; an item that is already listed
            // keeps the type of its first result.
            var supplyResult = this.GetOrCreateSupplyResultForItem(externalReferenceItem, assetMetadataInfo.MaxAssetMetadata.GetExternalReferenceType());

            if (assignReferencingItem) {
                supplyResult.AddReferencingItem(referencingItem);
            }

            // process recursively
            if (this.mMaxAssetsManager.SupportsExtension(externalReferenceFilePath.FileExtension)) {
                // Only files whose extension the assets manager supports are scanned; their own
                // references get this item as referencing item.
                await this.FindReferencesForItemAsync(externalReferenceItem, depth + 1, true).ConfigureAwait(false);
            }
        }

        private ItemSupplyResult GetOrCreateSupplyResultForItem(BusinessObjects.IBaseItem externalReferenceItem, ExternalReferenceType extReferenceType) {
            // Interface operands compare by reference, so a path yields one result only if the
            // items manager returns the same instance each time. A file reached from two items
            // gets AddReferencingItem called for each.
            var result = this.mParams.SupplyResults.FirstOrDefault(s => s.Result == externalReferenceItem);
            if (result == null) {
                result = ItemSupplyResult.ForExternalReferenceFile(externalReferenceItem, extReferenceType);
                // Results reach the caller only through this list, which is appended to in place.
                this.mParams.SupplyResults.Add(result);
            }

            return result;
        }
    }

    /// <summary>
    /// SupplyResults is the caller's own list and is filled by the action.
    /// </summary>
    internal class GetExternalReferencesActionParams {

        public Connecter.Model.BusinessObjects.IBaseItem Item { get; private set; }

        public List<ItemSupplyResult> SupplyResults { get; private set; }

        public CancellationToken Cancellation { get; private set; }

        public GetExternalReferencesActionParams(Connecter.Model.BusinessObjects.IBaseItem item, List<ItemSupplyResult> supplyResults, CancellationToken cancellation) {
            this.Item = item;
            this.Cancellation = cancellation;
            this.SupplyResults = supplyResults;
        }
    }
}
