using System.Threading.Tasks;
using System.Net;
using sybelio.api.Rest.Web;
using Connecter.Authentication;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    /// <summary>
    /// Deletes a folder blob by blob, because blob storage has no folder object to remove in one
    /// call.
    /// </summary>
    class DeleteFolderAction
    {
        private readonly AzureBlobStoreApi mApi;
        private readonly AzureBlobStoreUrlProvider mUrlProvider;
        private readonly AzureBlobStoreRequestService mRequestService;
        private readonly IWebRequestFactory mWebRequestFactory;
        private readonly DeleteFolderActionParams mParams;

        public DeleteFolderAction(AzureBlobStoreApi api, AzureBlobStoreUrlProvider urlProvider, AzureBlobStoreRequestService requestService, IWebRequestFactory webRequestFactory, DeleteFolderActionParams prms)
        {
            mApi = api;
            mUrlProvider = urlProvider;
            mRequestService = requestService;
            mWebRequestFactory = webRequestFactory;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Only the results of a single ListBlobsAsync call are deleted; blobs that call does
            // not return remain.
            EnumerationResults results = await mApi.ListBlobsAsync(mParams.FolderPath.FullPath).ConfigureAwait(false);
            // Deletes run one after another, and the first failure stops the loop, leaving the
            // remaining blobs in place.
            foreach (Blob blob in results.Blobs)
            {
                await TryDeleteBlobAsync(blob).ConfigureAwait(false);
            }
        }

        private async Task TryDeleteBlobAsync(Blob blob)
        {
            await mRequestService.MakeRequestAsync(
                async () =>
                {
                    // The request is built inside the lambda so that each attempt gets a fresh
                    // request with the current bearer token.
                    IWebRequest request = mWebRequestFactory.CreateDeleteRequestWithAuthorization(mUrlProvider.GetBlobUrl(new Connecter.WebFilePath(blob.Name)), mRequestService.GetBearerTokenAuthHeaderValue());
                    mRequestService.InitializeRequestHeaders(request);
                    await request.SendAsync().ConfigureAwait(false);
                },
                httpStatusCode => httpStatusCode.IsNotFound() ? HandleErrorResult.DoNotThrow() : HandleErrorResult.Throw()
            ).ConfigureAwait(false);
        }
    }

    class DeleteFolderActionParams
    {
        public Connecter.WebDirectoryPath FolderPath
        {
            get;
            private set;
        }

        public DeleteFolderActionParams(Connecter.WebDirectoryPath folderPath)
        {
            FolderPath = folderPath;
        }
    }
}
