using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Connecter.Authentication;
using Connecter.AzureAD;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.HostedWorkspace;
using Newtonsoft.Json.Linq;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Client of the hosted workspace service (the connecter app): sign-in by email/password or by
    /// a Microsoft account, the workspaces of a user with their PostgreSQL details, workspace
    /// status and messages, and the workspace's workflows, web catalog and version control data
    /// stores. The host is set once through Initialize and shared by every caller; the static
    /// calls take the user they act for, the instance calls act for the active user.
    /// </summary>
    [Export(typeof(IConnecterAppApi))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ConnecterAppApi : IConnecterAppApi
    {
        private static readonly HttpWebRequestFactoryBase msWebRequestFactory = ConnecterApiWebRequestFactory.Instance;
        private static readonly TokenStorage msTokenStorage = new TokenStorage();
        private static volatile ConnecterAppUrlProvider msUrlProvider;

        /// <summary>
        /// Error codes of the data store answers, beside ConnecterAppApiErrorCodes.InvalidGrant.
        /// </summary>
        private const int NoPermissionsError = 128;
        private const int NotFoundError = 129;

        private readonly ITeamworkModuleState mTeamworkModuleState;

        [ImportingConstructor]
        public ConnecterAppApi(ITeamworkModuleState teamworkModuleState)
        {
            mTeamworkModuleState = teamworkModuleState;
        }

        /// <summary>
        /// Points every later call at the given service host.
        /// </summary>
        public static void Initialize(string connecterAppHost)
        {
            msUrlProvider = new ConnecterAppUrlProvider(connecterAppHost);
        }

        private static ConnecterAppUrlProvider Urls
        {
            get
            {
                var urls = msUrlProvider;
                if (urls == null)
                {
                    throw new InvalidOperationException("The connecter app API has not been initialized with a host");
                }
                return urls;
            }
        }

        //
        // Authentication
        //

        public static async Task<IAccountInfo> AuthenticateUserAsync(string email, string password)
        {
            return await AuthenticateAsync(email, new { email = email, password = password }).ConfigureAwait(false);
        }

        /// <summary>
        /// Signs the user in to their Microsoft account, then signs that account in to the service
        /// with the tokens Microsoft issued.
        /// </summary>
        public static async Task<Tuple<IAccountInfo, TokenAuthenticationData>> AuthenticateMicrosoftUserAsync()
        {
            AuthenticateMSAccountResult msResult = await AzureADService.AuthenticateAsync().ConfigureAwait(false);
            var token = new TokenAuthenticationData(IdentityProviders.AzureAD.Guid, msResult.IdToken, msResult.AccessTokenData.Token, msResult.AccessTokenData.SerializedToken);

            IAccountInfo accountInfo = await AuthenticateAsync(msResult.Username, CreateAuthenticationBody(null, UserAuthenticationMethod.ForToken(token))).ConfigureAwait(false);
            return Tuple.Create(accountInfo, token);
        }

        /// <summary>
        /// The account the given credentials belong to, as the sign-in answers it.
        /// </summary>
        public static async Task<IAccountInfo> GetAccountInfoAsync(string email, UserAuthenticationMethod authenticationMethod)
        {
            return await AuthenticateAsync(email, CreateAuthenticationBody(email, authenticationMethod)).ConfigureAwait(false);
        }

        private static object CreateAuthenticationBody(string email, UserAuthenticationMethod authenticationMethod)
        {
            switch (authenticationMethod.Type)
            {
                case UserAuthenticationMethodType.Password:
                    return new { email = email, password = authenticationMethod.Password.Value };
                case UserAuthenticationMethodType.Token:
                    return new
                    {
                        accessToken = authenticationMethod.TokenData.AccessToken,
                        idToken = authenticationMethod.TokenData.IDToken,
                        identityProviderGuid = authenticationMethod.TokenData.IdentityProviderGuid
                    };
                default:
                    throw new NotSupportedException("Authentication method not supported");
            }
        }

        private static async Task<AccountInfo> AuthenticateAsync(string email, object body)
        {
            var authenticationInfo = await msWebRequestFactory
                .CreatePostRequest(Urls.AuthenticateUrl, body)
                .GetResponseAsync<AccountAuthenticationInfo>().ConfigureAwait(false);

            if (authenticationInfo == null)
            {
                throw new ConnecterAppApiException("The server returned no answer to the sign-in");
            }

            if (authenticationInfo.error > 0)
            {
                if (authenticationInfo.error == (int)ApiError.InvalidUsernameOrPassword)
                {
                    throw new InvalidUsernameOrPasswordExeption(authenticationInfo.message);
                }
                if (authenticationInfo.error == (int)ApiError.invalidToken)
                {
                    throw new InvalidTokenException(authenticationInfo.message);
                }
                throw new ConnecterAppApiException(string.Format("Unknown error code '{0}' was returned from the server", authenticationInfo.error));
            }

            msTokenStorage.UpdateAccessToken(authenticationInfo.id, authenticationInfo.access_token);
            return new AccountInfo(authenticationInfo.id, authenticationInfo.guid, authenticationInfo.name, authenticationInfo.access_token, email);
        }

        /// <summary>
        /// Sends a request with the user's access token; signs the user in first when no token is
        /// held, and once more when the service refuses the token held (401).
        /// </summary>
        private static async Task<T> SendAsync<T>(HostedTeamworkWorkspaceUser user, Func<string, Task<T>> sendAsync)
        {
            string accessToken = msTokenStorage.GetAccessTokenFor(user.ID);
            if (string.IsNullOrEmpty(accessToken))
            {
                accessToken = (await GetAccountInfoAsync(user.Email, user.AuthenticationMethod).ConfigureAwait(false)).AccessToken;
            }

            try
            {
                return await sendAsync(accessToken).ConfigureAwait(false);
            }
            catch (System.Net.WebException ex) when ((ex.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                accessToken = (await GetAccountInfoAsync(user.Email, user.AuthenticationMethod).ConfigureAwait(false)).AccessToken;
                return await sendAsync(accessToken).ConfigureAwait(false);
            }
        }

        private static IWebRequest Authorized(IWebRequest request, string accessToken)
        {
            request.SetAuthorizationHeader("Bearer " + accessToken);
            return request;
        }

        //
        // Workspaces
        //

        public static Task<List<WorkspaceInfo>> GetWorkspacesForUserAsync(HostedTeamworkWorkspaceUser user)
        {
            return SendAsync(user, async token =>
                await Authorized(msWebRequestFactory.CreateGetRequest(Urls.WorkspacesUrl), token)
                    .GetResponseAsync<List<WorkspaceInfo>>().ConfigureAwait(false) ?? new List<WorkspaceInfo>());
        }

        public static Task<UserWorkspaceStatus> GetWorkspaceStatusAsync(HostedTeamworkWorkspaceUser user, IHostedTeamworkWorkspace workspace)
        {
            return SendAsync(user, token =>
                Authorized(msWebRequestFactory.CreateGetRequest(Urls.GetWorkspaceStatusUrl(workspace.ID)), token)
                    .GetResponseAsync<UserWorkspaceStatus>());
        }

        /// <summary>
        /// The messages the service holds for the workspace, each with an id, a type and a body
        /// (JSON text).
        /// </summary>
        public static async Task<dynamic> GetWorkspaceMessagesAsync(HostedTeamworkWorkspaceUser user, long workspaceID)
        {
            JArray messages = await SendAsync(user, token =>
                Authorized(msWebRequestFactory.CreateGetRequest(Urls.GetWorkspaceMessagesUrl(workspaceID)), token)
                    .GetResponseAsync<JArray>()).ConfigureAwait(false);
            return messages ?? new JArray();
        }

        public static Task DeleteWorkspaceMessageAsync(HostedTeamworkWorkspaceUser user, long workspaceID, string messageID)
        {
            return SendAsync(user, token =>
                Authorized(msWebRequestFactory.CreateDeleteRequest(Urls.GetWorkspaceMessageUrl(workspaceID, messageID)), token)
                    .GetResponseTextAsync());
        }

        //
        // IConnecterAppApi: calls made for the active user
        //

        private HostedTeamworkWorkspaceUser ActiveUser
        {
            get { return (HostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser; }
        }

        public async Task<WorkspaceDataStoreInfo> GetWebCatalogDataStoreAsync(IHostedTeamworkWorkspace workspace)
        {
            DataStoreDto dataStore = await SendAsync(ActiveUser, token =>
                Authorized(msWebRequestFactory.CreateGetRequest(Urls.GetWebCatalogDataStoreUrl(workspace.ID)), token)
                    .GetResponseAsync<DataStoreDto>()).ConfigureAwait(false);
            return dataStore == null || dataStore.type == 0 ? null : dataStore.ToDataStoreInfo();
        }

        public async Task<GetVersionControlResult> GetVersionControlAsync(IHostedTeamworkWorkspace workspace)
        {
            VersionControlDto versionControl = await SendAsync(ActiveUser, token =>
                Authorized(msWebRequestFactory.CreateGetRequest(Urls.GetVersionControlUrl(workspace.ID)), token)
                    .GetResponseAsync<VersionControlDto>()).ConfigureAwait(false);

            if (versionControl == null || versionControl.error == NotFoundError || string.IsNullOrEmpty(versionControl.guid))
            {
                return GetVersionControlResult.NotAvailable();
            }
            if (versionControl.error == NoPermissionsError || versionControl.data_store == null)
            {
                return GetVersionControlResult.NoPermissions(Guid.Parse(versionControl.guid));
            }
            return GetVersionControlResult.Available(Guid.Parse(versionControl.guid), versionControl.data_store.ToDataStoreInfo());
        }

        public async Task<IEnumerable<Workflow>> GetWorkflowsAsync(IHostedTeamworkWorkspace workspace)
        {
            List<WorkflowDto> workflows = await SendAsync(ActiveUser, token =>
                Authorized(msWebRequestFactory.CreateGetRequest(Urls.GetWorkflowsUrl(workspace.ID)), token)
                    .GetResponseAsync<List<WorkflowDto>>()).ConfigureAwait(false);

            return (workflows ?? new List<WorkflowDto>())
                .Select(w => new Workflow(w.name, w.ordering_priority,
                    (w.statuses ?? new List<StatusDto>()).Select(s => new Status(w.name, s.name, (Color)ColorConverter.ConvertFromString(s.color))).ToArray()))
                .ToArray();
        }

        public Task<RefreshDataStorageTokenResult> RefreshWebCatalogsAccessTokenAsync(IHostedTeamworkWorkspace workspace)
        {
            return RefreshAccessTokenAsync(Urls.GetWebCatalogDataStoreTokenUrl(workspace.ID));
        }

        public Task<RefreshDataStorageTokenResult> RefreshVersionControlAccessTokenAsync(IHostedTeamworkWorkspace workspace)
        {
            return RefreshAccessTokenAsync(Urls.GetVersionControlTokenUrl(workspace.ID));
        }

        /// <summary>
        /// Opens the service's page that shows a Dropbox access token for the user to copy.
        /// </summary>
        public Task OpenDropboxDisplayTokenUrlAsync()
        {
            return Task.Run(() => Process.Start(Urls.DropboxDisplayTokenUrl));
        }

        private async Task<RefreshDataStorageTokenResult> RefreshAccessTokenAsync(string url)
        {
            RefreshTokenDto refreshed = await SendAsync(ActiveUser, token =>
                Authorized(msWebRequestFactory.CreatePostRequest(url), token)
                    .GetResponseAsync<RefreshTokenDto>()).ConfigureAwait(false);

            if (refreshed == null)
            {
                return RefreshDataStorageTokenResult.Failed(RefreshDataStorageTokenStatus.Failed, "The server returned no answer");
            }
            switch (refreshed.error)
            {
                case 0:
                    return refreshed.aws_credentials != null
                        ? RefreshDataStorageTokenResult.Successful(DataStorageCredentials.ForAWS(refreshed.aws_credentials.ToCredentials()))
                        : RefreshDataStorageTokenResult.Successful(DataStorageCredentials.WithAccessToken(refreshed.access_token));
                case ConnecterAppApiErrorCodes.InvalidGrant:
                    return RefreshDataStorageTokenResult.Failed(RefreshDataStorageTokenStatus.InvalidGrant, refreshed.message);
                case NoPermissionsError:
                    return RefreshDataStorageTokenResult.Failed(RefreshDataStorageTokenStatus.NoPermissions, refreshed.message);
                default:
                    return RefreshDataStorageTokenResult.Failed(RefreshDataStorageTokenStatus.Failed, refreshed.message);
            }
        }

        //
        // Service answers
        //

        private class AwsCredentialsDto
        {
            public string access_key_id { get; set; }
            public string secret_access_key { get; set; }
            public string session_token { get; set; }

            public AWSCredentials ToCredentials()
            {
                return new AWSCredentials(access_key_id, secret_access_key, session_token);
            }
        }

        private class DataStoreDto
        {
            public WorkspaceDataStoreType type { get; set; }
            public string access_token { get; set; }
            public string folder_id { get; set; }
            public string storage_account_name { get; set; }
            public string container_name { get; set; }
            public string bucket_name { get; set; }
            public AwsCredentialsDto aws_credentials { get; set; }

            public WorkspaceDataStoreInfo ToDataStoreInfo()
            {
                switch (type)
                {
                    case WorkspaceDataStoreType.Dropbox:
                        return WorkspaceDataStoreInfo.Dropbox(access_token);
                    case WorkspaceDataStoreType.OneDrive:
                        return WorkspaceDataStoreInfo.OneDrive(access_token);
                    case WorkspaceDataStoreType.GoogleDrive:
                        return WorkspaceDataStoreInfo.GoogleDrive(access_token, folder_id);
                    case WorkspaceDataStoreType.AzureBlobStore:
                        return WorkspaceDataStoreInfo.AzureBlobStore(new AzureBlobStorageData(access_token, storage_account_name, container_name));
                    case WorkspaceDataStoreType.GoogleObjectStore:
                        return WorkspaceDataStoreInfo.GoogleObjectStorage(new GoogleObjectStorageData(bucket_name, access_token));
                    case WorkspaceDataStoreType.AmazonS3:
                        return WorkspaceDataStoreInfo.AmazonS3(new AWSStorageData(bucket_name, aws_credentials?.ToCredentials()));
                    default:
                        throw new ConnecterAppApiException(string.Format("Unknown data store type '{0}' was returned from the server", type));
                }
            }
        }

        private class VersionControlDto
        {
            public int error { get; set; }
            public string guid { get; set; }
            public DataStoreDto data_store { get; set; }
        }

        private class StatusDto
        {
            public string name { get; set; }
            public string color { get; set; }
        }

        private class WorkflowDto
        {
            public string name { get; set; }
            public int ordering_priority { get; set; }
            public List<StatusDto> statuses { get; set; }
        }

        private class RefreshTokenDto
        {
            public int error { get; set; }
            public string message { get; set; }
            public string access_token { get; set; }
            public AwsCredentialsDto aws_credentials { get; set; }
        }
    }

    /// <summary>
    /// Builds the service's endpoint addresses from one host, fixed at construction.
    /// </summary>
    internal class ConnecterAppUrlProvider
    {
        private readonly string mApiUrl;

        public readonly string AuthenticateUrl;
        public readonly string WorkspacesUrl;
        public readonly string DropboxDisplayTokenUrl;

        public ConnecterAppUrlProvider(string host)
        {
            mApiUrl = host.EndsWith("/") ? host : host + "/";
            AuthenticateUrl = mApiUrl + "authentication";
            WorkspacesUrl = mApiUrl + "v1/workspaces";
            DropboxDisplayTokenUrl = mApiUrl + "dropbox/display_token";
        }

        private string WorkspaceUrl(long workspaceID, string path)
        {
            return string.Format("{0}v1/workspaces/{1}/{2}", mApiUrl, workspaceID, path);
        }

        public string GetWorkspaceStatusUrl(long workspaceID) => WorkspaceUrl(workspaceID, "status");
        public string GetWorkspaceMessagesUrl(long workspaceID) => WorkspaceUrl(workspaceID, "messages");
        public string GetWorkspaceMessageUrl(long workspaceID, string messageID) => WorkspaceUrl(workspaceID, "messages/" + Uri.EscapeDataString(messageID));
        public string GetWorkflowsUrl(long workspaceID) => WorkspaceUrl(workspaceID, "workflows");
        public string GetWebCatalogDataStoreUrl(long workspaceID) => WorkspaceUrl(workspaceID, "webcatalog/data_store");
        public string GetWebCatalogDataStoreTokenUrl(long workspaceID) => WorkspaceUrl(workspaceID, "webcatalog/data_store/token");
        public string GetVersionControlUrl(long workspaceID) => WorkspaceUrl(workspaceID, "version_control");
        public string GetVersionControlTokenUrl(long workspaceID) => WorkspaceUrl(workspaceID, "version_control/data_store/token");
    }
}
