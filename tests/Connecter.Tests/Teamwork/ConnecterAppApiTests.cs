using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Security;
using Connecter.Teamwork;
using Connecter.Teamwork.HostedWorkspace;
using ConnecterAppServer;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The hosted workspace service client against a local stand-in of the service.
    /// </summary>
    public class ConnecterAppApiTests : IDisposable
    {
        private readonly ConnecterAppRestServer mServer = new ConnecterAppRestServer();
        private readonly AppAccount mAccount = new AppAccount { id = 7, guid = "0f8fad5b-d9cb-469f-a165-70867728950e", name = "Ann", email = "ann@example.com", password = "secret" };
        private readonly AppWorkspace mWorkspace;

        public ConnecterAppApiTests()
        {
            mServer.Accounts.Add(mAccount);
            mWorkspace = new AppWorkspace
            {
                id = 3, guid = "7c9e6679-7425-40de-944b-e07fc1f90ae7", workspace_name = "Studio", server = "localhost", port = 5432,
                database_user = "studio_user", password = "db-pass", use_ssl = false, database_name = "studio_db", max_accounts = 5
            };
            mWorkspace.members[mAccount.id] = new AppMembership { status = "Available", permissions = "Custom", custom_permissions = { "a56b086c-7441-431c-b79a-5808971d8d99" } };
            mWorkspace.messages.Add(new AppMessage { id = "m1", type = "InitializeWorkspace", body = "{}" });
            mWorkspace.messages.Add(new AppMessage { id = "m2", type = "CleanAccountData", body = "{\"accountId\":9}" });
            mServer.Workspaces.Add(mWorkspace);
            mServer.Workspaces.Add(new AppWorkspace { id = 4, guid = Guid.NewGuid().ToString(), workspace_name = "Not Ann's" });
            ConnecterAppApi.Initialize(mServer.BaseUrl);
        }

        public void Dispose()
        {
            mServer.Dispose();
        }

        private HostedTeamworkWorkspaceUser CreateUser(string password)
        {
            return new HostedTeamworkWorkspaceUser(mAccount.id, new Guid(mAccount.guid), mAccount.email, mAccount.name,
                UserAuthenticationMethod.ForPassword(new Password("encrypted", password)));
        }

        [Fact]
        public async Task SignedInUserGetsTheirWorkspacesWithTheDatabaseDetails()
        {
            IAccountInfo account = await ConnecterAppApi.AuthenticateUserAsync("ann@example.com", "secret");
            List<WorkspaceInfo> workspaces = await ConnecterAppApi.GetWorkspacesForUserAsync(CreateUser("secret"));

            Assert.Equal(7, account.ID);
            Assert.Equal(mAccount.guid, account.Guid);
            Assert.Equal("Ann", account.Name);
            Assert.False(string.IsNullOrEmpty(account.AccessToken));
            var workspace = Assert.Single(workspaces);
            Assert.Equal(new object[] { 3L, mWorkspace.guid, "Studio", "localhost", 5432, "studio_user", "db-pass", false, "studio_db" },
                new object[] { workspace.id, workspace.guid, workspace.workspace_name, workspace.server, workspace.port, workspace.database_user, workspace.password, workspace.use_ssl, workspace.GetDatabaseName() });
        }

        [Fact]
        public async Task WrongPasswordOrUnknownMicrosoftTokenIsRefused()
        {
            await Assert.ThrowsAsync<InvalidUsernameOrPasswordExeption>(() => ConnecterAppApi.AuthenticateUserAsync("ann@example.com", "wrong"));

            var token = new TokenAuthenticationData(Guid.NewGuid(), "id-token", "unknown-access-token", null);
            await Assert.ThrowsAsync<InvalidTokenException>(() => ConnecterAppApi.GetAccountInfoAsync("ann@example.com", UserAuthenticationMethod.ForToken(token)));

            mAccount.msAccessToken = "ms-access-token";
            var known = new TokenAuthenticationData(Guid.NewGuid(), "id-token", "ms-access-token", null);
            Assert.Equal(7, (await ConnecterAppApi.GetAccountInfoAsync("ann@example.com", UserAuthenticationMethod.ForToken(known))).ID);
        }

        [Fact]
        public async Task StatusAndMessagesOfAWorkspaceSurviveAnExpiredToken()
        {
            var user = CreateUser("secret");
            var workspace = new FakeHostedWorkspace(3);

            UserWorkspaceStatus status = await ConnecterAppApi.GetWorkspaceStatusAsync(user, workspace);
            mServer.ExpireTokens();
            dynamic messages = await ConnecterAppApi.GetWorkspaceMessagesAsync(user, 3);
            await ConnecterAppApi.DeleteWorkspaceMessageAsync(user, 3, "m1");

            Assert.Equal(HostedWorkspaceStatus.Available, status.Status);
            Assert.Equal(Connecter.Teamwork.Permissions.Custom, status.Permissions);
            Assert.Equal(new[] { "a56b086c-7441-431c-b79a-5808971d8d99" }, status.CustomPermissions.Select(p => p.Guid));
            Assert.Equal(5, status.max_accounts);
            Assert.Equal("studio_db", status.Workspace.GetDatabaseName());
            Assert.Equal("Ann", status.account_info.name);
            Assert.Equal(new[] { "InitializeWorkspace", "CleanAccountData" }, ((IEnumerable<dynamic>)messages).Select(m => (string)m.type));
            Assert.Equal(new[] { "m2" }, mWorkspace.messages.Select(m => m.id));
            Assert.Equal(2, mServer.Calls.Count(c => c == "POST /authentication"));
        }

        [Fact]
        public async Task VersionControlOfTheActiveUsersWorkspaceAndItsTokenRefresh()
        {
            var workspace = new FakeHostedWorkspace(3);
            var moduleState = new TeamworkModuleState(null);
            moduleState.Initialize(CreateUser("secret"), workspace, null);
            IConnecterAppApi api = new ConnecterAppApi(moduleState);

            var none = await api.GetVersionControlAsync(workspace);
            mWorkspace.version_control_guid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            mWorkspace.version_control_data_store = new AppDataStore { type = 1, access_token = "dropbox-token" };
            var available = await api.GetVersionControlAsync(workspace);
            mWorkspace.next_access_token = "fresh-token";
            var refreshed = await api.RefreshVersionControlAccessTokenAsync(workspace);
            mWorkspace.refresh_error = 127;
            var refused = await api.RefreshVersionControlAccessTokenAsync(workspace);

            Assert.Equal(GetVersionControlStatus.NotAvailable, none.Status);
            Assert.Equal(GetVersionControlStatus.Available, available.Status);
            Assert.Equal(new Guid(mWorkspace.version_control_guid), available.VersionControlGuid);
            Assert.Equal(WorkspaceDataStoreType.Dropbox, available.DataStoreInfo.Type);
            Assert.Equal("dropbox-token", available.DataStoreInfo.AccessToken);
            Assert.Equal("fresh-token", refreshed.Credentials.AccessToken);
            Assert.Equal(RefreshDataStorageTokenStatus.InvalidGrant, refused.Status);
        }

        private class FakeHostedWorkspace : IHostedTeamworkWorkspace
        {
            public FakeHostedWorkspace(long id) { ID = id; }
            public long ID { get; }
            public Guid Guid => Guid.Empty;
            public string DatabaseName => throw new NotSupportedException();
            public string ConnectionString => throw new NotSupportedException();
            public TeamworkServerLoginCredentials LoginCredentials => throw new NotSupportedException();
            public WorkspaceType WorkspaceType => WorkspaceType.HostedTeamwork;
            public string Location => "hosted";
            public string DisplayName => "hosted";
            public FilePath CacheDatabasePath => throw new NotSupportedException();
            public FilePath CacheThumbnailsDatabasePath => throw new NotSupportedException();
            public FilePath CacheMaterialThumbnailsDatabasePath => throw new NotSupportedException();
            public FilePath CacheRevitThumbnailsDatabasePath => throw new NotSupportedException();
            public IWorkspaceSettingsProvider SettingsProvider => throw new NotSupportedException();
            public bool Equals(IWorkspace other) => ReferenceEquals(this, other);
        }
    }
}
