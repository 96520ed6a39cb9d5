/*
 * Status text constants for the fully synced state and syncing updated metadata.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class StatusMessages
    {
        public const string AllSynced = "All synced for now";
        public const string SyncingUpdatedMetadata = "Now syncing updated metadata";
    }
}
