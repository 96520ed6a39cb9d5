/*
 * Deletes every blob listed under a folder path, one blob at a time. ExecuteAsync repeatedly lists
 * the folder through the blob store API and passes each newly seen blob to TryDeleteBlobAsync.
 * That method builds an authorized DELETE request for the blob's URL and sends it through the
 * request service, which treats a not-found reply as success. The folder path comes from
 * DeleteFolderActionParams, which holds only that value.
 */
using System.Threading.Tasks;
using System.Net;
using sybelio.api.Rest.Web;
using Connecter.Authentication;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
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
            // The folder is listed again after each pass until no blobs remain under it, or until
            // a listing holds only blobs already tried.
            var triedNames = new System.Collections.Generic.HashSet<string>();
            bool anyListed;
            do
            {
                anyListed = false;
                EnumerationResults results = await mApi.ListBlobsAsync(mParams.FolderPath.FullPath).ConfigureAwait(false);
                // A listing with no Blobs collection ends the loop at once, even on the first
                // pass.
                if (results.Blobs == null)
                    break;
                foreach (Blob blob in results.Blobs)
                {
                    // HashSet.Add returns false for a name already tried, so each blob gets at
                    // most one delete attempt. For example, if a listing returns a and b, both are
                    // deleted; if the next listing still shows a, nothing new is added and the
                    // loop stops.
                    if (!triedNames.Add(blob.Name))
                        continue;
                    anyListed = true;
                    // Deletes run one after another; a thrown error stops the remaining deletes
                    // and the remaining passes.
                    await TryDeleteBlobAsync(blob).ConfigureAwait(false);
                }
            } while (anyListed);
        }

        private async Task TryDeleteBlobAsync(Blob blob)
        {
            await mRequestService.MakeRequestAsync(
                async () =>
                {
                    // The URL and bearer token header are built inside the lambda, so each run of
                    // it reads the token current at that moment.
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
