/*
 * Flat, serializable form of WebCatalogSyncProgress used by the settings storage. FromSyncProgress
 * turns the Guid into a string, the step type into its code, and the data set and history into
 * arrays. ToSyncProgress reverses each of these conversions.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using Connecter.Components.WebCatalogsEventsDispatcher;
    using System.Linq;

    internal class WebCatalogSyncProgressDTO
    {
        public static WebCatalogSyncProgressDTO FromSyncProgress(WebCatalogSyncProgress progress)
        {
            // Error, OperationInfo and CurrentSyncer are assigned by reference, so the DTO and the
            // progress share those objects until serialization.
            return new WebCatalogSyncProgressDTO()
            {
                WebCatalogGuid = progress.WebCatalogGuid.ToString(),
                IsSyncingChanges = progress.IsSyncingChanges,
                LastWorkspaceEventID = progress.LastWorkspaceEventID,
                AttempsCount = progress.AttempsCount,
                CurrentStepType = progress.CurrentStepType.Code,
                DataSetEntries = progress.Data.Entries.ToArray(),
                Error = progress.Error,
                OperationInfo = progress.OperationInfo,
                CurrentSyncer = progress.CurrentSyncer,
                SyncHistory = progress.SyncHistory.ToArray(),
                SyncedAssetsCount = progress.SyncedAssetsCount
            };
        }

        public string WebCatalogGuid { get; set; }

        public bool IsSyncingChanges { get; set; }

        public long LastWorkspaceEventID { get; set; }

        public int AttempsCount { get; set; }

        public int SyncedAssetsCount { get; set; }

        public StepTypeCode CurrentStepType { get; set; }

        public ProgressError Error { get; set; }

        public OperationInfo OperationInfo { get; set; }

        public DataSetEntry[] DataSetEntries { get; set; }

        public SyncerInfo CurrentSyncer { get; set; }

        public SyncHistoryEntry[] SyncHistory { get; set; }

        /// <summary>
        /// Null arrays, such as from JSON lacking those fields, become an empty history and a new
        /// empty DataSet; an empty entry array also gets the parameterless DataSet.
        /// </summary>
        public WebCatalogSyncProgress ToSyncProgress()
        {
            return new WebCatalogSyncProgress(
                StringUtil.ToGuid(WebCatalogGuid),
                StepType.GetTypeByCode(CurrentStepType),
                LastWorkspaceEventID,
                AttempsCount,
                IsSyncingChanges,
                OperationInfo,
                Error,
                CurrentSyncer,
                SyncHistory == null ? new SyncHistoryEntry[0] : SyncHistory,
                SyncedAssetsCount,
                DataSetEntries == null || DataSetEntries.Length == 0 ? new DataSet() : new DataSet(DataSetEntries));
        }
    }
}
