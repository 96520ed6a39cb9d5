/*
 * Contract for persisting web catalog sync state: an integer fix version, the main sync progress
 * and the previews sync progress, plus ClearProgressAsync for clearing progress.
 */
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface IProgressStorage
    {
        Task<int> GetLastFixVersionAsync();
        Task SetLastFixVersionAsync(int version);
        Task<WebCatalogSyncProgress> GetSyncProgressAsync();
        Task<PreviewsSyncProgress> GetPreviewsSyncProgressAsync();
        Task SaveSyncProgressAsync(WebCatalogSyncProgress progress);
        Task SavePreviewsSyncProgressAsync(PreviewsSyncProgress previewsSyncProgress);
        Task ClearProgressAsync();
    }
}
