/*
 * Sends authenticated requests to a web catalogs server and turns the responses into catalog
 * details, GUID lists and asset previews. Each public method builds its request in a lambda that
 * takes an access token and hands it, with the active user, to SendRequestCoreAsync. That method
 * limits how many calls run at once and reads the cached token. When the token is missing or the
 * server answers Unauthorized, it authenticates through AuthenticateUserAsync and tries again.
 * Because MEF creates this part as shared, the token storage and the ten-slot semaphore are shared
 * by every importer of IWebCatalogsApi.
 */
using sybelio.api.Exceptions;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Default implementation of the IWebCatalogsApi
    /// </summary>
    [Export(typeof(IWebCatalogsApi))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class WebCatalogsApi : IWebCatalogsApi
    {
        /// <summary>
        /// The api call might return a 401 error code if the user token is expired
        /// </summary>
        private static bool ShouldAthenticateUser(Exception ex)
        {
            // Unauthorized can arrive in two forms: a WebException carrying an HTTP status, or a
            // RestAPIServerException. Any other exception returns false, so the caller rethrows it
            // instead of re-authenticating.
            if (ex is WebException)
            {
                var statusCode = ((WebException)ex).TryGetStatusCode();
                // TryGetStatusCode returns a nullable value, so a WebException with no readable
                // status yields false.
                return statusCode == HttpStatusCode.Unauthorized && statusCode.HasValue;
            }
            else
            {
                var apiException = ex as RestAPIServerException;
                return apiException != null && apiException.StatusCode == HttpStatusCode.Unauthorized;
            }
        }

        /// <summary>
        /// Call the server. 
        /// Authenticate the user and try again up to five times if the access token is missing or rejected.
        /// </summary>
        private async Task<T> SendRequestCoreAsync<T>(HostedTeamworkWorkspaceUser user, Func<string, Task<T>> getResponseAsync)
        {
            // The slot is held across every try, including any authentication, so a retrying call
            // keeps its place and at most ten calls are in flight at once.
            using (await mConcurrentApiCallsSemaphore.AcquireSlotAsync().ConfigureAwait(false))
            {
                T result = default(T);

                // Keep track of how many tries we had
                for (int tries = 0; tries < 5; ++tries)
                {
                    bool shouldAuthenticate = false;

                    try
                    {
                        // The token is read again on each pass, so a token stored by the previous
                        // pass's authentication is used here.
                        string accessToken = mTokenStorage.GetAccessTokenFor(user.ID);

                        if (StringUtil.IsNullOrEmpty(accessToken))
                        {
                            // The access token is not set - either this is the first time or the user is not authorized.
                            // Let's authorize the user first.
                            shouldAuthenticate = true;
                        }
                        else
                        {
                            // Break leaves the loop only after a successful call, so the result
                            // returned below comes from that call.
                            result = await getResponseAsync(accessToken).ConfigureAwait(false);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If it's the last time, throw the exception. Don't suffer indefinitely,
                        // just try a few times before giving up.
                        if (tries == 4)
                            throw;

                        // Errors other than Unauthorized propagate immediately without consuming
                        // further tries.
                        if (ShouldAthenticateUser(ex))
                            shouldAuthenticate = true;
                        else
                            throw;
                    }

                    // Authentication failures before the last pass are swallowed so the loop tries
                    // again. For example, pass 0 finds no token and authenticates, then pass 1
                    // sends the request. If the server keeps rejecting it, pass 4 rethrows the
                    // server's error.
                    try
                    {
                        if (shouldAuthenticate)
                        {
                            var authInfo = await AuthenticateUserAsync(user).ConfigureAwait(false);
                            mTokenStorage.UpdateAccessToken(user.ID, authInfo.AccessToken);
                        }
                    }
                    catch (Exception)
                    {
                        if (tries == 4)
                            throw;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Authenticates the user on the server and returns the account info for further communication
        /// </summary>
        private async Task<AccountInfo> AuthenticateUserAsync(HostedTeamworkWorkspaceUser user)
        {
            object dataToSend = null;

            // Only the Password and Token methods produce a request body; any other type throws
            // before anything is sent.
            switch (user.AuthenticationMethod.Type)
            {
                case UserAuthenticationMethodType.Password:
                    {
                        dataToSend = new
                        {
                            email = user.Email,
                            password = user.AuthenticationMethod.Password.Value
                        };
                    }
                    break;
                case UserAuthenticationMethodType.Token:
                    {
                        dataToSend = new
                        {
                            accessToken = user.AuthenticationMethod.TokenData.AccessToken,
                            idToken = user.AuthenticationMethod.TokenData.IDToken,
                            identityProviderGuid = user.AuthenticationMethod.TokenData.IdentityProviderGuid
                        };
                    }
                    break;
                default:
                    throw new NotSupportedException("Authentication method not supported");
            }

            // The anonymous object is posted to the authenticate URL, so its property names become
            // the field names the server receives.
            var authenticationInfo = await (mWebRequestFactory
                .CreatePostRequest(mUrlProvider.ApiAuthenticateUrl, dataToSend)
                .GetResponseAsync<AccountAuthenticationInfo>().ConfigureAwait(false));

            // A positive error field marks failure, while zero or below is treated as success. The
            // codes 121 and 124 map to dedicated exceptions, and every other positive code becomes
            // a ConnecterAppApiException naming the code.
            if (authenticationInfo.error > 0)
            {
                if (authenticationInfo.error == 121)
                {
                    throw new InvalidUsernameOrPasswordExeption(authenticationInfo.message);
                }
                else if (authenticationInfo.error == 124)
                {
                    throw new InvalidTokenException(authenticationInfo.message);
                }
                else
                {
                    throw new ConnecterAppApiException(string.Format("Unknown error code '{0}' was returned from the server", authenticationInfo.error));
                }
            }

            // The token is cached under the user's ID, so later passes of SendRequestCoreAsync
            // find it without authenticating again.
            mTokenStorage.UpdateAccessToken(user.ID, authenticationInfo.access_token);

            return new AccountInfo(authenticationInfo.id, authenticationInfo.guid, authenticationInfo.name, authenticationInfo.access_token, user.Email);
        }

        /// <summary>
        /// Camel-case property names are used when event batches are serialized in SendEventsAsync.
        /// </summary>
        private readonly JsonSerializerSettings mSerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly HttpWebRequestFactoryJSON mWebRequestFactory = ConnecterApiWebRequestFactory.Instance;
        private readonly TokenStorage mTokenStorage = new TokenStorage();
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly WebCatalogsUrlProvider mUrlProvider;
        /// <summary>
        /// Allows ten concurrent server calls per instance; further callers wait asynchronously in
        /// SendRequestCoreAsync.
        /// </summary>
        private readonly SemaphoreSlim mConcurrentApiCallsSemaphore = new SemaphoreSlim(10);

        [ImportingConstructor]
        public WebCatalogsApi(ITeamworkModuleState teamworkModuleState, IHostedTeamworkSettings hostedTeamworkSettings)
        {
            mTeamworkModuleState = teamworkModuleState;
            // Every endpoint URL used below is derived from this one host setting.
            mUrlProvider = new WebCatalogsUrlProvider(hostedTeamworkSettings.WebCatalogsAppHost);
        }

        public async Task<bool> IsWebCatalogActiveForWorkspaceAsync(Guid workspaceGuid)
        {
            var webCatalogDetails = await GetWebCatalogDetailsForWorkspaceAsync(workspaceGuid).ConfigureAwait(false);
            // The result is true only when GetWebCatalogDetailsForWorkspaceAsync finds a catalog
            // with a non-empty Guid.
            return webCatalogDetails != null;
        }

        public async Task<WebCatalogDetails> GetWebCatalogDetailsForWorkspaceAsync(Guid workspaceGuid)
        {
            // ActiveUser is cast explicitly, so an active user of another type throws
            // InvalidCastException before any request is made.
            var webCatalog = await SendRequestCoreAsync((HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser, accessToken =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.WebCatalogsUrl,
                    accessToken, new Parameter("workspaceGuid", workspaceGuid.ToString()));
                return request.GetResponseAsync<WebCatalogDetails>();
            })
            .ConfigureAwait(false);

            // A null response counts as a server error, not as "no catalog".
            if (webCatalog == null)
                throw new ConnecterAppApiException("No web catalog details were returned from the server");

            // A response with an empty Guid means the workspace has no web catalog, and callers
            // receive null.
            return StringUtil.IsNullOrEmpty(webCatalog.Guid) ? null : webCatalog;
        }

        public Task SendEventAsync(Guid webCatalogGuid, IIntegrationEvent evnt)
        {
            // A single event is sent as a one-element batch, so both methods share one endpoint
            // and body format.
            return SendEventsAsync(webCatalogGuid, new IIntegrationEvent[] { evnt });
        }

        public Task SendEventsAsync(Guid webCatalogGuid, IReadOnlyList<IIntegrationEvent> batch)
        {
            return SendRequestCoreAsync((HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser, accessToken =>
            {
                string endpoint = mUrlProvider.GetEventsUrlForWebCatalog(webCatalogGuid);
                // Serialization happens inside the lambda, so every retry rebuilds the same body
                // from the batch.
                string body = JSONSerializer.Instance.SerializeToString(batch, mSerializerSettings);
                var request = mWebRequestFactory.CreatePostRequestWithJsonBodyAndAuthorization(endpoint, accessToken, body);
                // Only completion matters here; the response object is not returned to the caller.
                return request.GetResponseObjectAsync();
            });
        }

        public Task<IEnumerable<Guid>> GetAssetGuidsAsync(Guid webCatalogGuid)
        {
            return SendRequestCoreAsync<IEnumerable<Guid>>((HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser, async accessToken =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.AssetGuidsUrl,
                    accessToken, new Parameter("webCatalogGuid", webCatalogGuid.ToString()));
                var response = await request.GetResponseAsync<GuidsResponse>().ConfigureAwait(false);
                // ToArray forces the string-to-Guid conversion to run inside the retry scope. A
                // conversion error therefore surfaces there as a non-Unauthorized exception and is
                // rethrown.
                return response.Guids.Select(g => g.ToGuid()).ToArray();
            });
        }


        public Task<IEnumerable<Guid>> GetTagGuidsAsync(Guid webCatalogGuid)
        {
            return SendRequestCoreAsync<IEnumerable<Guid>>((HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser, async accessToken =>
            {
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.TagGuidsUrl,
                    accessToken, new Parameter("webCatalogGuid", webCatalogGuid.ToString()));
                var response = await request.GetResponseAsync<GuidsResponse>().ConfigureAwait(false);
                // Same shape as GetAssetGuidsAsync, but uses the tag GUIDs endpoint.
                return response.Guids.Select(g => g.ToGuid()).ToArray();
            });
        }

        public Task<IEnumerable<WebCatalogAssetPreviewInfo>> GetPreviewsForAssetAsync(Guid webCatalogGuid, Guid assetGuid)
        {
            return SendRequestCoreAsync<IEnumerable<WebCatalogAssetPreviewInfo>>((HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser, async accessToken =>
            {
                // The asset goes into the URL through GetAssetPreviewsUrl, while the catalog is
                // passed as a request parameter.
                var request = mWebRequestFactory.CreateGetRequestWithAuthorization(mUrlProvider.GetAssetPreviewsUrl(assetGuid),
                    accessToken, new Parameter("webCatalogGuid", webCatalogGuid.ToString()));
                return await request.GetResponseAsync<List<WebCatalogAssetPreviewInfo>>().ConfigureAwait(false);
            });
        }
    }
}
