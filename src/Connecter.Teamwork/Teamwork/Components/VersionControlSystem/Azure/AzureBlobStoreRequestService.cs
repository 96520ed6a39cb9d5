/*
 * Adapts the shared retry-and-refresh request service to Azure Blob Storage. It wraps a plain
 * access token string for the base class and adds the storage API version header to each request
 * it is given.
 */
using System;
using System.Threading.Tasks;
using Connecter.Authentication;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
    /// <summary>
    /// Deals with the communications between the client application and the Azure BlobStore.
    /// </summary>
    internal class AzureBlobStoreRequestService : RequestService
    {
        public AzureBlobStoreRequestService(IHostedTeamworkWorkspace hostedTeamworkWorkspace, string accessToken, Func<IHostedTeamworkWorkspace, Task<RefreshDataStorageTokenResult>> refreshCredentialsAction)
            : base(hostedTeamworkWorkspace, new AccessTokenData(accessToken, new byte[0]), refreshCredentialsAction)
        { }

        public void InitializeRequestHeaders(IWebRequest request)
        {
            // Azure Storage reads this header to choose which REST API version serves the request.
            request.Headers.Add("x-ms-version", "2020-10-02");
        }
    }
}
