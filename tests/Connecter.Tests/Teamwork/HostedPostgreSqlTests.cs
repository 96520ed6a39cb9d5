using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Security;
using Connecter.Teamwork;
using Connecter.Teamwork.Components.WebCatalogsEventDispatcher;
using Connecter.Teamwork.DataAccess;
using Connecter.Teamwork.HostedWorkspace;
using ConnecterAppServer;
using Moq;
using Npgsql;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The hosted workspace's raw SQL paths against this machine's PostgreSQL (CONNECTER_TEST_PG, set
    /// by .ci/run), after a sign-in through the program's service client to the local stand-in of
    /// the hosted service, whose workspace details point at that server. Each test makes its own
    /// database and drops it after.
    /// </summary>
    public class HostedPostgreSqlTests : IDisposable
    {
        private static readonly string msServer = Environment.GetEnvironmentVariable("CONNECTER_TEST_PG");
        private static readonly byte[] msPasswordEntropy = { 3, 1, 4, 1, 5, 9, 2, 6 };

        private readonly ConnecterAppRestServer mServer = new ConnecterAppRestServer();
        private readonly AppAccount mAccount = new AppAccount { id = 7, guid = "0f8fad5b-d9cb-469f-a165-70867728950e", name = "Ann", email = "ann@example.com", password = "secret" };
        private readonly AppWorkspace mWorkspace;
        private readonly string mDatabase = "connecter_test_" + Guid.NewGuid().ToString("N");
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "hosted-postgresql-tests-" + Guid.NewGuid().ToString("N"));
        private string mRole;

        public HostedPostgreSqlTests()
        {
            var server = new NpgsqlConnectionStringBuilder(msServer ?? string.Empty);
            mServer.Accounts.Add(mAccount);
            mWorkspace = new AppWorkspace
            {
                id = 3, guid = "7c9e6679-7425-40de-944b-e07fc1f90ae7", workspace_name = "Studio", server = server.Host, port = server.Port,
                database_user = server.Username, password = server.Password, use_ssl = false, database_name = mDatabase, max_accounts = 5
            };
            mWorkspace.members[mAccount.id] = new AppMembership();
            mWorkspace.messages.Add(new AppMessage { id = "m1", type = "InitializeWorkspace", body = "{}" });
            mServer.Workspaces.Add(mWorkspace);
            ConnecterAppApi.Initialize(mServer.BaseUrl);
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            mServer.Dispose();
            Directory.Delete(mRoot, true);
            if (msServer == null)
                return;

            NpgsqlConnection.ClearAllPools();
            AsServerAdmin("DROP DATABASE IF EXISTS " + mDatabase + " WITH (FORCE)");
            if (mRole != null)
                AsServerAdmin("DROP ROLE " + mRole);
        }

        private void AsServerAdmin(string sql)
        {
            using (var connection = new NpgsqlConnection(msServer + ";Database=postgres"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Signs in and takes the workspace the service lists, as the workspace manager does.</summary>
        private async Task<Tuple<HostedTeamworkWorkspaceUser, HostedTeamworkWorkspace>> SignInAsync()
        {
            IAccountInfo account = await ConnecterAppApi.AuthenticateUserAsync(mAccount.email, mAccount.password);
            var user = new HostedTeamworkWorkspaceUser(account.ID, account.Guid.ToGuid(), mAccount.email, account.Name,
                UserAuthenticationMethod.ForPassword(HosteamTeamworkPasswordFactory.Create(mAccount.password, msPasswordEntropy)));
            WorkspaceInfo info = (await ConnecterAppApi.GetWorkspacesForUserAsync(user)).Single();
            var workspace = new HostedTeamworkWorkspace(TeamworkServerLoginCredentialsFactory.FromWorkspaceInfo(info, msPasswordEntropy),
                new Mock<IWorkspaceSettingsProvider>().Object, info.id, info.guid, info.GetDatabaseName(), info.workspace_name, DirectoryPath.Create(mRoot));
            return Tuple.Create(user, workspace);
        }

        private async Task<Tuple<HostedTeamworkWorkspaceUser, HostedTeamworkWorkspace>> SignInToInitializedWorkspaceAsync()
        {
            var signedIn = await SignInAsync();
            await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(signedIn.Item1, signedIn.Item2);
            return signedIn;
        }

        private List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var connection = new NpgsqlConnection(msServer + ";Database=" + mDatabase))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("p" + i, values[i]);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        private void InsertEvent(long userID, string userName, IWorkspaceEvent evnt)
        {
            Query("INSERT INTO workspaceevents (userguid, username, event) VALUES (@p0, @p1, @p2)", userID.ToString(), userName, WorkspaceEventsSerializer.SerializeToBytes(evnt));
        }

        /// <summary>
        /// The first start of a new workspace: the service's InitializeWorkspace message makes the
        /// initializer create the database from the template and stamp it; a repeated message meets
        /// the existing tables and keeps the stamp; with no message nothing is done.
        /// </summary>
        [PostgreSqlFact]
        public async Task ANewWorkspaceDatabaseIsCreatedFromTheTemplateOnceAndStampedWithTheLatestVersion()
        {
            var signedIn = await SignInAsync();

            var created = await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(signedIn.Item1, signedIn.Item2);
            mWorkspace.messages.Add(new AppMessage { id = "m2", type = "InitializeWorkspace", body = "{}" });
            var repeated = await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(signedIn.Item1, signedIn.Item2);
            var nothingToDo = await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(signedIn.Item1, signedIn.Item2);

            Assert.False(created.IsAlreadyInitialized);
            Assert.False(repeated.IsAlreadyInitialized);
            Assert.True(nothingToDo.IsAlreadyInitialized);
            Assert.Empty(mWorkspace.messages);
            var tables = Query("SELECT table_name FROM information_schema.tables WHERE table_schema = 'public'").Select(r => (string)r[0]).ToArray();
            Assert.Subset(new HashSet<string>(tables), new HashSet<string> { "workspacemetadata", "activeconnections", "usersettings", "locks", "items", "previews",
                "workspaceevents", "itemversions", "itemfeedbackcontexts", "itemversionfeedbackreplyconnecterpaths" });
            Assert.Equal(new[] { "GUID=" + mWorkspace.guid, "Version=" + Connecter.Teamwork.HostedWorkspace.WorkspaceUpdates.GetWorkspaceUpdates().Max(u => u.Version) },
                Query("SELECT key, value FROM workspacemetadata ORDER BY key").Select(r => r[0] + "=" + r[1]));
            Assert.True(PostgresDbService.IsWorkspaceAccessible(signedIn.Item2));
            signedIn.Item2.ChangeDatabaseName(mDatabase + "_gone");
            Assert.False(PostgresDbService.IsWorkspaceAccessible(signedIn.Item2));
        }

        /// <summary>
        /// A new workspace whose database name has capitals gets its database under that very name,
        /// so the initializer's own connection to it finds it.
        /// </summary>
        [PostgreSqlFact]
        public async Task ANewWorkspaceDatabaseKeepsTheCapitalsOfItsName()
        {
            string name = "Studio_" + Guid.NewGuid().ToString("N");
            mWorkspace.database_name = name;
            try
            {
                var signedIn = await SignInAsync();

                var created = await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(signedIn.Item1, signedIn.Item2);

                Assert.False(created.IsAlreadyInitialized);
                Assert.True(PostgresDbService.IsWorkspaceAccessible(signedIn.Item2));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                AsServerAdmin("DROP DATABASE IF EXISTS \"" + name + "\" WITH (FORCE)");
                AsServerAdmin("DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
            }
        }

        /// <summary>
        /// Starting a new workspace whose database account may not create its database is refused as
        /// an access problem; a server that does not answer, as a connection problem.
        /// </summary>
        [PostgreSqlFact]
        public async Task AStartTheDatabaseAccountCannotCarryOutIsRefusedAsAnAccessOrConnectionProblem()
        {
            mRole = "connecter_test_" + Guid.NewGuid().ToString("N");
            AsServerAdmin("CREATE ROLE " + mRole + " LOGIN PASSWORD 'plain-user'");
            mWorkspace.database_user = mRole;
            mWorkspace.password = "plain-user";
            var signedIn = await SignInAsync();
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var creds = signedIn.Item2.LoginCredentials;

            var refused = await Assert.ThrowsAsync<WorkspaceAccessException>(() => new SetStartupWorkspaceAction("app", null, signedIn.Item2, signedIn.Item1).ExecuteAsync());
            signedIn.Item2.ChangeCredentials(new TeamworkServerLoginCredentials(creds.Server, closedPort, creds.DatabaseUser, creds.Password, false));
            await Assert.ThrowsAsync<WorkspaceConnectionException>(() => new SetStartupWorkspaceAction("app", null, signedIn.Item2, signedIn.Item1).ExecuteAsync());

            Assert.Equal("42501", Assert.IsType<PostgresException>(refused.InnerException).SqlState);
            Assert.Equal(new[] { "m1" }, mWorkspace.messages.Select(m => m.id));
        }

        /// <summary>
        /// A CleanAccountData message removes that account's own rows in one transaction and is then
        /// deleted; the signed-in user's rows stay.
        /// </summary>
        [PostgreSqlFact]
        public async Task ARemovedAccountsDataIsCleanedFromTheWorkspaceOnStart()
        {
            var signedIn = await SignInToInitializedWorkspaceAsync();
            var tagID = (long)Query("INSERT INTO tags (guid, name) VALUES (@p0, 'Logos') RETURNING id", Guid.NewGuid().ToString()).Single()[0];
            foreach (var userID in new[] { 7L, 9L })
            {
                Query("INSERT INTO usersettings (userid, settingkey, value) VALUES (@p0, 1, 'x')", userID);
                Query("INSERT INTO itemattributes (userid, fullpathenc, directoryfullpathenc, attribute) VALUES (@p0, 'a', 'd', 1)", userID);
                Query("INSERT INTO repositoryattributes (userid, fullpathenc, attribute) VALUES (@p0, 'd', 1)", userID);
                Query("INSERT INTO tagattributes (userid, tagid, tagguid, attribute) VALUES (@p0, @p1, 'g', 1)", userID, tagID);
            }
            mWorkspace.messages.Add(new AppMessage { id = "c1", type = "CleanAccountData", body = "{\"accountId\":9}" });

            await HostedTeamworkWorkspaceMessageProcessor.ProcessWorkspaceMessagesAsync(signedIn.Item1, signedIn.Item2);

            Assert.Empty(mWorkspace.messages);
            foreach (var table in new[] { "usersettings", "itemattributes", "repositoryattributes", "tagattributes" })
            {
                Assert.Equal(new object[] { 7L }, Query("SELECT userid FROM " + table).Select(r => r[0]));
            }
        }

        /// <summary>
        /// The events monitor takes the newest event as its baseline, listens for the template's
        /// insert notification and hands the handlers the events inserted after it, with their
        /// originator; events of this user are skipped for a handler that asks so.
        /// </summary>
        [PostgreSqlFact]
        public async Task TheEventsMonitorIsNotifiedOfInsertedEventsAndDispatchesThoseOfOtherUsers()
        {
            var signedIn = await SignInToInitializedWorkspaceAsync();
            var moduleState = new TeamworkModuleState(null);
            moduleState.Initialize(signedIn.Item1, signedIn.Item2, null);
            var handler = new RecordingEventsHandler();
            var settingsFactory = new Mock<IHostedTeamworkUserSettingsProviderFactory>();
            settingsFactory.Setup(f => f.CreateSettingsProvider(It.IsAny<IHostedTeamworkWorkspace>(), It.IsAny<IHostedTeamworkWorkspaceUser>())).Returns(new DummySettingsProvider());
            InsertEvent(9, "Bob", new CategoryChangedWorkspaceEvent("old", "Name", "Before"));

            var monitor = new HostedWorkspaceEventsMonitor(moduleState, new[] { handler }, settingsFactory.Object);
            monitor.Initialize();
            monitor.StartMonitoring();
            try
            {
                var watch = Stopwatch.StartNew();
                while (Query("SELECT 1 FROM pg_stat_activity WHERE datname = @p0 AND query LIKE 'LISTEN%'", mDatabase).Count == 0)
                {
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "the monitor did not listen");
                    await Task.Delay(100);
                }
                InsertEvent(7, "Ann", new CategoryChangedWorkspaceEvent("mine", "Name", "Own"));
                InsertEvent(9, "Bob", new CategoryChangedWorkspaceEvent("tag-1", "Name", "Brands"));

                Assert.Same(handler.Received.Task, await Task.WhenAny(handler.Received.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            }
            finally
            {
                monitor.StopMonitoring();
            }

            var data = Assert.Single(handler.Events);
            Assert.False(data.IsFromThisAppInstance);
            Assert.Equal(new object[] { 9L, "Bob" }, new object[] { data.Originator.UserInfo.ID, data.Originator.UserInfo.UserName });
            var evnt = Assert.IsType<CategoryChangedWorkspaceEvent>(data.Event);
            Assert.Equal(new[] { "tag-1", "Brands" }, new[] { evnt.CategoryGuid, evnt.PropertyValue });
            Assert.Equal(0, handler.UnobservedCount);
        }

        /// <summary>
        /// Web catalog locks: one holder per lock type while its expiry lasts; an expired lock is
        /// taken over without touching the other type's lock, and the old holder then cannot extend
        /// it; a released lock is free at once.
        /// </summary>
        [PostgreSqlFact]
        public async Task AWebCatalogLockIsHeldUntilItExpiresOrIsReleased()
        {
            var workspace = (await SignInToInitializedWorkspaceAsync()).Item2;
            var locker = new Locker("app-a", PostgreSqlDatabaseConnectionFactory.Instance, workspace);
            var other = new LocksDbService(PostgreSqlDatabaseConnectionFactory.Instance, workspace);

            IDisposable imagesSync = await locker.AcquirePreviewImagesSyncLock(CancellationToken.None);
            bool dispatchTaken = await other.TryGetLockAsync("b1", LockTypes.EventsDispatch, "app-b");
            bool imagesSyncRefused = !await other.TryGetLockAsync("b2", LockTypes.ImagesSync, "app-b");
            await other.UpdateLockAsync(LockTypes.EventsDispatch, "b1", DateTime.UtcNow.AddMinutes(-1));
            bool expiredTakenOver = await other.TryGetLockAsync("c1", LockTypes.EventsDispatch, "app-c");
            bool lostLockNotExtended = !await other.UpdateLockAsync(LockTypes.EventsDispatch, "b1", DateTime.UtcNow.AddMinutes(1));
            var locks = Query("SELECT type, lockerid FROM locks ORDER BY type").Select(r => r[0] + ":" + r[1]).ToArray();
            imagesSync.Dispose();
            bool releasedTaken = await other.TryGetLockAsync("b3", LockTypes.ImagesSync, "app-b");

            Assert.Equal(new[] { true, true, true, true, true }, new[] { dispatchTaken, imagesSyncRefused, expiredTakenOver, lostLockNotExtended, releasedTaken });
            Assert.Equal(new[] { LockTypes.ImagesSync + ":app-a", LockTypes.EventsDispatch + ":app-c" }, locks);
        }

        private sealed class RecordingEventsHandler : IWorkspaceEventsHandler
        {
            public readonly List<WorkspaceEventData> Events = new List<WorkspaceEventData>();
            public readonly TaskCompletionSource<bool> Received = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public int UnobservedCount;

            public string ID => "recorder";
            public double OrderingPriority => 0;
            public bool SkipEventsFromThisAppInstance => true;
            public WorkspaceEventsHandlerInitResult Initialize() => WorkspaceEventsHandlerInitResult.Keep;

            public Task HandleEventAsync(WorkspaceEventData eventData)
            {
                lock (Events) Events.Add(eventData);
                Received.TrySetResult(true);
                return Task.CompletedTask;
            }

            public Task HandleUnobservedEventAsync(IWorkspaceEvent evnt)
            {
                Interlocked.Increment(ref UnobservedCount);
                return Task.CompletedTask;
            }
        }

        private sealed class PostgreSqlFactAttribute : FactAttribute
        {
            public PostgreSqlFactAttribute()
            {
                if (msServer == null)
                {
                    Skip = "CONNECTER_TEST_PG (a PostgreSQL login, set by .ci/run) is not set";
                }
            }
        }
    }
}
