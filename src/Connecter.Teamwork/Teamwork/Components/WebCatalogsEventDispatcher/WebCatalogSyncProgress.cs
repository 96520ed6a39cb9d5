/*
 * Holds the mutable state of one web catalog sync: its place in the workspace event stream,
 * current step, retry attempts, error, operation status, syncer, synced asset count and a data
 * set. Create builds the starting state with zero attempts and assets, no error or operation info,
 * empty history and an empty data set. Sync history is kept oldest first and bounded by
 * AddToHistory.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using Connecter.Components.WebCatalogsEventsDispatcher;
    using System.Collections.Generic;

    internal class WebCatalogSyncProgress
    {
        /// <summary>
        /// Cap on SyncHistory that AddToHistory enforces by dropping the oldest entry.
        /// </summary>
        public const int MaxSyncHistoryEntriesCount = 50;

        public static WebCatalogSyncProgress Create(System.Guid webCatalogGuid, StepType currentStepType, SyncerInfo currentSyncer, long lastWorkspaceEventID, bool isSyncingChanges)
        {
            return new WebCatalogSyncProgress(webCatalogGuid, currentStepType, lastWorkspaceEventID, 0, isSyncingChanges, null, null, currentSyncer, new SyncHistoryEntry[0], 0, new DataSet());
        }

        #region Properties

        public System.Guid WebCatalogGuid { get; set; }

        public long LastWorkspaceEventID { get; set; }

        public bool IsSyncingChanges { get; set; }

        public int SyncedAssetsCount { get; set; }

        public int AttempsCount { get; set; }

        public StepType CurrentStepType { get; set; }

        public OperationInfo OperationInfo { get; set; }

        public ProgressError Error { get; set; }

        public SyncerInfo CurrentSyncer { get; set; }

        private readonly List<SyncHistoryEntry> mSyncHistoryEntries = new List<SyncHistoryEntry>();

        public IEnumerable<SyncHistoryEntry> SyncHistory
        {
            get { return mSyncHistoryEntries; }
        }

        public DataSet Data { get; private set; }

        #endregion

        public WebCatalogSyncProgress(System.Guid webCatalogGuid, StepType currentStepType, long lastWorkspaceEventID, int attempsCount, bool isSyncingChanges, OperationInfo operationInfo, ProgressError error, SyncerInfo currentSyncer, IEnumerable<SyncHistoryEntry> syncHistory, int syncedAssetsCount,
            DataSet dataSet)
        {
            WebCatalogGuid = webCatalogGuid;
            LastWorkspaceEventID = lastWorkspaceEventID;
            CurrentStepType = currentStepType;
            AttempsCount = attempsCount;
            IsSyncingChanges = isSyncingChanges;
            OperationInfo = operationInfo;
            Error = error;
            CurrentSyncer = currentSyncer;
            // Copies the given entries into the owned list; AddRange throws on null, so the shown
            // callers pass an empty array when there is no history.
            mSyncHistoryEntries.AddRange(syncHistory);
            SyncedAssetsCount = syncedAssetsCount;
            Data = dataSet;
        }

        public void ClearError()
        {
            Error = null;
        }

        public void ClearAttempsCount()
        {
            AttempsCount = 0;
        }

        public void AddToHistory(SyncHistoryEntry syncHistoryEntry)
        {
            // Example: with 50 entries, adding another first removes index 0, the oldest, so the
            // count stays at 50 and the new entry is last.
            if (mSyncHistoryEntries.Count >= MaxSyncHistoryEntriesCount)
            {
                mSyncHistoryEntries.RemoveAt(0);
            }

            mSyncHistoryEntries.Add(syncHistoryEntry);
        }
    }

}
