/*
 * Holds a flag and a WebCatalogSyncProgress together, both set by the constructor and read-only
 * outside the class.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class InitializeDispatchProgressResult
    {
        public bool IsAlreadyInitialized { get; private set; }
        public WebCatalogSyncProgress SyncProgress { get; private set; }

        /// <summary>
        /// Both arguments are stored exactly as passed; a null syncProgress is accepted without any
        /// check.
        /// </summary>
        public InitializeDispatchProgressResult(bool isAlreadyInitialized, WebCatalogSyncProgress syncProgress)
        {
            this.IsAlreadyInitialized = isAlreadyInitialized;
            this.SyncProgress = syncProgress;
        }
    }
}
