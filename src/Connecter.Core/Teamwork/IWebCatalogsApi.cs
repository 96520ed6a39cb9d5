/*
 * Asynchronous web catalog calls: the workspace Guid is used to check whether a catalog is active
 * and to fetch its details, while the tag, asset, preview and event calls take the web catalog's
 * own Guid, so callers first resolve that from the details.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;


namespace Connecter.Teamwork
{
    public interface IWebCatalogsApi
    {
        Task<bool> IsWebCatalogActiveForWorkspaceAsync(Guid workspaceGuid);

        Task<WebCatalogDetails> GetWebCatalogDetailsForWorkspaceAsync(Guid workspaceGuid);

        Task<IEnumerable<Guid>> GetTagGuidsAsync(Guid webCatalogGuid);
        Task<IEnumerable<Guid>> GetAssetGuidsAsync(Guid webCatalogGuid);
        Task<IEnumerable<WebCatalogAssetPreviewInfo>> GetPreviewsForAssetAsync(Guid webCatalogGuid, Guid assetGuid);

        Task SendEventAsync(Guid webCatalogGuid, IIntegrationEvent evnt);
        Task SendEventsAsync(Guid webCatalogGuid, IReadOnlyList<IIntegrationEvent> events);
    }
}
