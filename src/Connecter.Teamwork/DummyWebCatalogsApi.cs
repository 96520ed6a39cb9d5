/*
 * Provides an IWebCatalogsApi implementation that sends no requests and returns empty or negative
 * results. It also provides a helper that builds web catalog endpoint URLs from one base address.
 * The URL provider normalizes the base once in its constructor and fills in fixed endpoints plus
 * two format strings that take a Guid.
 */
using Connecter.AzureAD;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
    internal class DummyWebCatalogsApi : IWebCatalogsApi
    {
        public Task<IEnumerable<Guid>> GetAssetGuidsAsync(Guid webCatalogGuid)
        {
            return Task.FromResult(Enumerable.Empty<Guid>());
        }
        public Task<IEnumerable<Guid>> GetTagGuidsAsync(Guid webCatalogGuid)
        {
            return Task.FromResult(Enumerable.Empty<Guid>());
        }
        public Task<WebCatalogDetails> GetWebCatalogDetailsForWorkspaceAsync(Guid workspaceGuid)
        {
            // Details come back as null rather than as an empty object, so callers must allow a
            // null result.
            return Task.FromResult<WebCatalogDetails>(null);
        }
        public Task<IEnumerable<WebCatalogAssetPreviewInfo>> GetPreviewsForAssetAsync(Guid webCatalogGuid, Guid assetGuid)
        {
            return Task.FromResult(Enumerable.Empty<WebCatalogAssetPreviewInfo>());
        }
        public Task<bool> IsWebCatalogActiveForWorkspaceAsync(Guid workspaceGuid)
        {
            return Task.FromResult(false);
        }
        public Task SendEventAsync(Guid webCatalogGuid, IIntegrationEvent evnt)
        {
            // Task.FromResult(false) is returned as a plain Task that is already completed, so
            // awaiting a send finishes at once.
            return Task.FromResult(false);
        }

        public Task SendEventsAsync(Guid webCatalogGuid, IReadOnlyList<IIntegrationEvent> events)
        {
            return Task.FromResult(false);
        }
    }

    internal class WebCatalogsUrlProvider
    {
        private readonly string EventsUrlFormat;
        private readonly string AssetPreviewsGuidUrlFormat;

        public readonly string WebCatalogsUrl;
        public readonly string AssetGuidsUrl;
        public readonly string TagGuidsUrl;

        public readonly string ApiAuthenticateUrl;

        public WebCatalogsUrlProvider(string webCatalogsUrl)
        {
            // Adds a trailing slash only when it is missing: a base of "api" becomes "api/",
            // giving WebCatalogsUrl "api/v1/webcatalogs/details", while a base already ending in
            // "/" is kept as is. A null base throws here.
            var apiUrl = webCatalogsUrl.EndsWith("/") ? webCatalogsUrl : webCatalogsUrl + "/";
            EventsUrlFormat = apiUrl + "integrations/connecter/webcatalogs/{0}/events";
            WebCatalogsUrl = apiUrl + "v1/webcatalogs/details";
            AssetGuidsUrl = apiUrl + "v1/assets/asset_guids";
            TagGuidsUrl = apiUrl + "v1/tags/tag_guids";
            AssetPreviewsGuidUrlFormat = apiUrl + "v1/assets/{0}/previews";
            ApiAuthenticateUrl = apiUrl + "authentication";
        }
        public string GetAssetPreviewsUrl(Guid assetGuid)
        {
            // string.Format writes the Guid into the {0} slot in its default hyphenated
            // 36-character form.
            return string.Format(AssetPreviewsGuidUrlFormat, assetGuid);
        }

        public string GetEventsUrlForWebCatalog(Guid webCatalogGuid)
        {
            return string.Format(EventsUrlFormat, webCatalogGuid);
        }
    }
}
