/*
 * Progress snapshot returned through IWebCatalogsSyncProgress. Most values are taken from a
 * WebCatalogSyncProgress, and the two change-related flags are supplied by the caller.
 */
using Connecter.Components.WebCatalogsEventsDispatcher;
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    class WebCatalogsSyncProgressInfo : IWebCatalogsSyncProgress
    {
        /// <summary>
        /// isProcessingChanges is stored as IsSyncingChanges. The provider passes
        /// progress.IsSyncingChanges here, and computes hasChangesToSync separately.
        /// </summary>
        public static WebCatalogsSyncProgressInfo FromSyncProgress(
            WebCatalogSyncProgress progress, bool hasChangesToSync, bool isProcessingChanges )
        {
            return new WebCatalogsSyncProgressInfo
            {
                HasChangesToSync = hasChangesToSync,
                IsSyncingChanges = isProcessingChanges,
                SyncedAssetsCount = progress.SyncedAssetsCount,
                CurrentSyncer = progress.CurrentSyncer,
                OperationInfo = progress.OperationInfo,
                SyncHistory = progress.SyncHistory,
                HasErrors = progress.Error != null
            };
        }

        public bool HasChangesToSync { get; set; }

        public bool IsSyncingChanges { get; set; }

        public int SyncedAssetsCount { get; set; }

        public SyncerInfo CurrentSyncer { get; set; }

        public IOperationInfo OperationInfo { get; set; }

        public IEnumerable<SyncHistoryEntry> SyncHistory { get; set; }

        public bool HasErrors { get; set; }
    }
}
