/*
 * Reports what is known about web catalog synchronization progress. A result is either one of two
 * shared instances that carry no progress or a new result from WithProgress. WithProgress always
 * marks the catalog Active and carries the progress object, whether the sync runs from this
 * instance, and the dedicated syncer details.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public class GetWebCatalogSyncProgressResult
    {
        /// <summary>
        /// Both shared instances leave SyncProgress null, so IsProgressAvailable is false for each;
        /// they differ only in WebCatalogStatus. Sharing them is possible because every setter is
        /// private.
        /// </summary>
        public static readonly GetWebCatalogSyncProgressResult ProgressNotAvailable = new GetWebCatalogSyncProgressResult(null, false, WebCatalogStatus.Active);
        public static readonly GetWebCatalogSyncProgressResult WebCatalogNotActive = new GetWebCatalogSyncProgressResult(null, false, WebCatalogStatus.NotActive);

        public static GetWebCatalogSyncProgressResult WithProgress(IWebCatalogsSyncProgress syncProgress, bool isSyncingFromCurrentInstance, DedicatedSyncerInfo dedicatedSyncer)
        {
            return new GetWebCatalogSyncProgressResult(syncProgress, isSyncingFromCurrentInstance, WebCatalogStatus.Active, dedicatedSyncer);
        }

        /// <summary>
        /// Availability depends only on SyncProgress being non-null, so WithProgress given a null
        /// progress also reports no progress.
        /// </summary>
        public bool IsProgressAvailable { get { return SyncProgress != null; } }
        public WebCatalogStatus WebCatalogStatus { get;  private set; }
        public bool IsSyncingFromCurrentInstance { get; private set; }
        public IWebCatalogsSyncProgress SyncProgress { get; private set; }
        public DedicatedSyncerInfo DedicatedSyncer { get; private set; }

        private GetWebCatalogSyncProgressResult(IWebCatalogsSyncProgress syncProgress, bool isSyncingFromCurrentInstance, WebCatalogStatus webCatalogStatus,
                                                DedicatedSyncerInfo dedicatedSyncer = null)
        {
            SyncProgress = syncProgress;
            WebCatalogStatus = webCatalogStatus;
            IsSyncingFromCurrentInstance = isSyncingFromCurrentInstance;
            DedicatedSyncer = dedicatedSyncer;
        }
    }
}
