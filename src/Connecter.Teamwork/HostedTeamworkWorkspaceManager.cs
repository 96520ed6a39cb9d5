/*
 * Manages hosted teamwork workspaces. It keeps the saved startup user and workspace settings,
 * signs users in through the static ConnecterAppApi, lists a user's workspaces and their live
 * sessions, and holds the connection opened when the startup workspace is activated. Initialize
 * must run first: it creates the local directories and points ConnecterAppApi at the configured
 * host. Changes to the saved startup data go through one async lock. Message handlers dispose the
 * held connection and save pending authentication changes when resources are released or the
 * application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Teamwork.HostedWorkspace;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;
using Npgsql;
using JetBrains.Annotations;

using IFileSystem = sybelio.IO.IFileSystem;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Exported under three contracts with a shared creation policy, so every import of these
    /// contracts within one composition container gets the same instance, and with it the same
    /// lock, settings, user cache and held connection.
    /// </summary>
    [Export(typeof(IHostedTeamworkWorkspaceManager))]
    [Export(typeof(IWorkspaceManager))]
    [Export(typeof(IHostedTeamworkSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [UsedImplicitly]
    class HostedTeamworkWorkspaceManager : IHostedTeamworkWorkspaceManager, IHostedTeamworkSettings
    {
        private readonly IFileSystem mFileSystem;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IApplicationInfoProvider mAppInfoProvider;
        private readonly IWorkspaceSettingsProviderFactory mSettingsProviderFactory;
        private readonly HostedTeamworkSettings mSettings;

        /// <summary>
        /// Set only by TryActivateStartupWorkspace and disposed by ReleaseActiveConnection in
        /// response to release and shutdown messages.
        /// </summary>
        private IDisposable mActiveWorkspaceConnection;

        /// <summary>
        /// Serializes SetActiveUserAsync, SetStartupWorkspaceAsync, GetActiveUserAsync and
        /// RemoveActiveUserAsync, so that a read of the startup data cannot interleave with a write
        /// or clear. The authentication and listing methods do not take it.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        private readonly DirectoryPath mHostedTeamworkDataDirectoryPath;
        private readonly DirectoryPath mLocalHostedTeamworkWorkspacesRootDirectoryPath;
        /// <summary>
        /// Keyed by user email, so repeated lookups for the same email reuse one
        /// HostedTeamworkWorkspaceUser and only refresh its authentication method.
        /// </summary>
        private readonly WeakReferencesCollectionCache<HostedTeamworkWorkspaceUser> mUsersCache;

        [ImportingConstructor]
        public HostedTeamworkWorkspaceManager(ISettingsManager settingsManager, IMessageMediator messageMediator, IFileSystem fileSystem,
            ITeamworkModuleState teamworkModuleState, ICommonSettingsProvider settingsProvider, IApplicationInfoProvider appInfoProvider, IWorkspaceSettingsProviderFactory settingsProviderFactory)
        {
            mFileSystem = fileSystem;
            mTeamworkModuleState = teamworkModuleState;
            mSettingsProviderFactory = settingsProviderFactory;
            mAppInfoProvider = appInfoProvider;

            mHostedTeamworkDataDirectoryPath = settingsManager.LocalTeamworkDataDirectory;
            // The local workspaces root lives inside the teamwork data directory and is also
            // handed to the settings, which derive per-workspace local paths from it.
            mLocalHostedTeamworkWorkspacesRootDirectoryPath = mHostedTeamworkDataDirectoryPath.GetChildDirectoryPath("hosted_teamwork_local_workspaces");
            mSettings = new HostedTeamworkSettings(settingsProvider, settingsProviderFactory, mLocalHostedTeamworkWorkspacesRootDirectoryPath);

            // These handlers are registered for the lifetime of the shared instance. Two of them
            // release the active connection and the third saves authentication changes.
            messageMediator.RegisterHandler("BeforeApplicationShutDownMessage", OnBeforeApplicationShuttingDownMessageHandler);
            messageMediator.RegisterHandler("ReleaseResourcesnMessage", OnReleaseResourcesMessageHandler);
            messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnAppIsShuttingDownMessageHandler);

            mUsersCache = new WeakReferencesCollectionCache<HostedTeamworkWorkspaceUser>();
        }

        public void Initialize()
        {
            mFileSystem.CreateDirectoryIfNotExists(mLocalHostedTeamworkWorkspacesRootDirectoryPath);
            mFileSystem.CreateDirectoryIfNotExists(mHostedTeamworkDataDirectoryPath);

            // Settings are initialized only after both directories exist, since they are given the
            // data directory to work in.
            mSettings.Initialize(mHostedTeamworkDataDirectoryPath);

            // Makes sure the static instance is set
            ConnecterAppApi.Initialize(mSettings.ConnecterAppHost);
        }

        public WorkspaceType WorkspaceType => WorkspaceType.HostedTeamwork;
        public double ActivationOrderingPriority => 10;

        public string ConnecterAppHost
        {
            get { return mSettings.ConnecterAppHost; }
            set
            {
                mSettings.SetConnecterAppHost(value);
                // Re-initializing the API here makes calls after a host change go to the new host
                // without a restart.
                ConnecterAppApi.Initialize(value);
            }
        }

        public string WebCatalogsAppHost
        {
            get { return mSettings.WebCatalogsAppHost; }
            set { mSettings.SetWebCatalogsAppHost(value); }
        }

        /// <summary>
        /// Both this method and HasConnectionsToWorkspaces answer from the same check, which is
        /// whether any startup data is stored.
        /// </summary>
        public bool HasLastUsedWorkspace() => mSettings.HasStartupData();

        public bool HasConnectionsToWorkspaces() => mSettings.HasStartupData();

        public bool TryGetStartupWorkspace(out IWorkspace workspace)
        {
            // Blocks the calling thread until the settings load completes. A failure inside the
            // load surfaces as an AggregateException from Result.
            var startupData = mSettings.TryLoadStartupDataAsync().Result;

            workspace = startupData.HasStartupData
                ? startupData.Workspace
                : null;

            return workspace != null;
        }

        public bool TryActivateStartupWorkspace(out IWorkspace workspace)
        {
            // The action uses the application GUID and version while it opens the workspace. Its
            // user, workspace, configuration and connection are read only after a true result.
            var action = new ActiveStartupWorkspaceAction(mFileSystem, mSettings, mTeamworkModuleState.ApplicationGUID, mAppInfoProvider.Version);
            if (!action.ExecuteAsync().Result)
            {
                workspace = null;
                return false;
            }

            // Module state is initialized only on success. On failure nothing here changes and the
            // out workspace is null.
            mTeamworkModuleState.Initialize(action.User, action.Workspace, action.Configuration);
            workspace = action.Workspace;
            // Kept so that the release and shutdown handlers can dispose it later.
            mActiveWorkspaceConnection = action.ActiveConnection;

            return true;
        }

        public async Task SetActiveUserAsync(IHostedTeamworkWorkspaceUser user)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The cast requires the concrete hosted user type, and any other implementation
                // throws InvalidCastException. The new startup data replaces whatever was stored
                // before.
                var startupData = StartupData.Create((HostedTeamworkWorkspaceUser)user);
                mSettings.SetStartupData(startupData);
            }
        }

        public async Task SetStartupWorkspaceAsync(IHostedTeamworkWorkspaceUser user, IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var action = new SetStartupWorkspaceAction(mTeamworkModuleState.ApplicationGUID, mSettings, (HostedTeamworkWorkspace)workspace, (HostedTeamworkWorkspaceUser)user);
                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public Task<HostedWorkspaceStatus> GetWorkspaceStatusAsync(IHostedTeamworkWorkspaceUser user, IWorkspace workspace)
        {
            // Task.Run accepts the async-returning delegate and unwraps it, so the caller awaits
            // the status itself and not a nested task. Building the action also runs off the
            // caller's thread.
            return Task.Run(() =>
            {
                GetWorkspaceStatusAction action = new GetWorkspaceStatusAction(mTeamworkModuleState.ApplicationGUID, (HostedTeamworkWorkspaceUser)user,
                    (HostedTeamworkWorkspace)workspace);
                return action.ExecuteAsync();
            });
        }

        public async Task<IHostedTeamworkWorkspaceUser> GetActiveUserAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var startupData = await mSettings.TryGetStartupDataAsync().ConfigureAwait(false);
                // No stored startup data means no active user.
                if (startupData == null)
                {
                    return null;
                }

                UserAuthenticationMethod auth;
                // Rebuilds the stored credentials using the settings' password entropy. If that
                // fails, the user is treated as absent rather than returned without
                // authentication.
                if (!startupData.TryCreateAuthenticationMethod(mSettings.PasswordEntropy, out auth))
                {
                    Log.Error("Error while trying to get authentication method");
                    return null;
                }

                // Reuses an existing cached instance for this email so that every holder sees the
                // refreshed authentication. Otherwise it creates and caches a new one.
                HostedTeamworkWorkspaceUser user = mUsersCache.GetItemsLocking(startupData.UserEmail).FirstOrDefault();
                if (user == null)
                {
                    user = new HostedTeamworkWorkspaceUser(
                        startupData.UserID, startupData.UserGuid, startupData.UserEmail, startupData.UserName, auth);
                    mUsersCache.AddItemLocking(user.Email, user);
                }
                else
                {
                    user.UpdateAuthenticationMethod(auth);
                }
                return user;
            }
        }

        public async Task RemoveActiveUserAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                mSettings.CleanStartupData();
            }
        }

        public async Task<IHostedTeamworkWorkspaceUser> AuthenticateUserWithAzureAsync()
        {
            // Unlike the password path, this neither reads nor fills the user cache, so each call
            // returns a fresh user object that carries token authentication.
            Tuple<IAccountInfo, TokenAuthenticationData> authData = await ConnecterAppApi
                .AuthenticateMicrosoftUserAsync()
                .ConfigureAwait(false);

            IAccountInfo accountInfo = authData.Item1;
            TokenAuthenticationData token = authData.Item2;

            return new HostedTeamworkWorkspaceUser(
                accountInfo.ID, accountInfo.Guid.ToGuid(), accountInfo.Email, accountInfo.Name, UserAuthenticationMethod.ForToken(token));
        }

        public Task<IHostedTeamworkWorkspaceUser> AuthenticateUserAsync(string email, string password)
        {
            // Any failure from the API call propagates through the returned task. The cache is
            // touched only after authentication succeeds.
            return Task.Run(async () =>
            {
                IAccountInfo accountInfo = await ConnecterAppApi.AuthenticateUserAsync(email, password).ConfigureAwait(false);

                HostedTeamworkWorkspaceUser user = mUsersCache.GetItemsLocking(email).FirstOrDefault();
                if (user == null)
                {
                    // The password is wrapped with the settings' entropy before being stored in
                    // the authentication method. The same wrapping is used when updating a cached
                    // user below.
                    user = new HostedTeamworkWorkspaceUser(accountInfo.ID, accountInfo.Guid.ToGuid(), email, accountInfo.Name, UserAuthenticationMethod.ForPassword(HosteamTeamworkPasswordFactory.Create(password, mSettings.PasswordEntropy)));
                    mUsersCache.AddItemLocking(email, user);
                }
                else
                {
                    UserAuthenticationMethod auth = UserAuthenticationMethod.ForPassword(HosteamTeamworkPasswordFactory.Create(password, mSettings.PasswordEntropy));
                    user.UpdateAuthenticationMethod(auth);
                }

                return (IHostedTeamworkWorkspaceUser)user;
            });
        }

        public Task<IEnumerable<IHostedTeamworkWorkspace>> GetWorkspacesForUserAsync(IHostedTeamworkWorkspaceUser user, CancellationToken cancellation)
        {
            // The token is passed to Task.Run, so a cancellation before the work starts cancels
            // the task. After that, cancellation is checked only once the server list has arrived,
            // and the in-flight request itself is not interrupted.
            return Task.Run<IEnumerable<IHostedTeamworkWorkspace>>(async () =>
            {
                var hostedUser = (HostedTeamworkWorkspaceUser)user;
                List<WorkspaceInfo> workspaces = await ConnecterAppApi.GetWorkspacesForUserAsync(hostedUser).ConfigureAwait(false);

                cancellation.ThrowIfCancellationRequested();

                // Each server entry becomes a workspace with credentials built from the entry,
                // plus a local folder keyed by its GUID. ToArray forces the mapping, including any
                // local path generation, to run inside the task instead of during later
                // enumeration.
                return workspaces.Select(i => CreateWorkspace(
                    TeamworkServerLoginCredentialsFactory.FromWorkspaceInfo(i, mSettings.PasswordEntropy), i.id, i.guid, i.workspace_name, i.GetDatabaseName(),
                        mSettings.GetOrGenerateLocalWorkspaceFullPath(i.guid.ToGuid()))).ToArray();

            }, cancellation);
        }

        private HostedTeamworkWorkspace CreateWorkspace(TeamworkServerLoginCredentials loginCredentials, long workspaceID, string workspaceGuid, string workspaceName, string databaseName,
            DirectoryPath localWorkspacePath)
        {
            // Each workspace gets its own settings provider from the factory.
            return new HostedTeamworkWorkspace(loginCredentials, mSettingsProviderFactory.CreateProvider(), workspaceID, workspaceGuid, databaseName, workspaceName, localWorkspacePath);
        }

        public Task<GetActiveSessionsResult> GetActiveSessionsForWorkspaceAsync(IHostedTeamworkWorkspace workspace)
        {
            return Task.Run(() =>
            {
                IEnumerable<ActiveConnection> connections = null;

                try
                {
                    // ToArray runs the query while the context is still open. Enumerating after
                    // the using block would hit a disposed context.
                    using (var db = new WorkspaceMetadataDatabaseContext((HostedTeamworkWorkspace) workspace))
                    {
                        connections = db.ActiveConnections.ToArray();
                    }
                }
                catch (PostgresException ex)
                {
                    // This can happen if workspace is currently not accessible or not properly setup
                    Log.Error(ex, "Error while accessing hosted workspace");
                    // Only PostgreSQL errors map to a not-accessible result, and any other
                    // exception faults the returned task.
                    return GetActiveSessionsResult.WorkspaceNotAccesible();
                }

                // Expired connections are dropped. An empty version becomes null, while a
                // non-empty but malformed version makes Version.Parse throw. A missing connection
                // time becomes DateTime.MinValue. For example, three rows with one expired yield
                // two sessions.
                var activeSessions = connections.Where(c => !c.IsExpired()).Select(c => new HostedTeamworkWorkspaceUserSession(
                    c.ID, 
                    StringUtil.IsNullOrEmpty(c.ApplicationVersion) ? null : Version.Parse(c.ApplicationVersion),
                    c.ConnectionTime ?? DateTime.MinValue, 
                    new HostedTeamworkWorkspaceUserInfo(c.UserID, c.UserName))
                ).ToImmutableArray();

                return GetActiveSessionsResult.Successful(activeSessions);
            });
        }

        //
        // Private Methods
        //

        private void ReleaseActiveConnection()
        {
            try
            {
                // The field is cleared only after Dispose returns, so repeated release messages
                // are harmless. If Dispose throws, the error is logged, the field keeps its value,
                // and a later message tries again.
                if (mActiveWorkspaceConnection != null)
                {
                    mActiveWorkspaceConnection.Dispose();
                    mActiveWorkspaceConnection = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while removing active connection");
            }
        }

        //
        // Message Handlers
        //
        private void OnAppIsShuttingDownMessageHandler()
        {
            try
            {
                var activeUser = mTeamworkModuleState.ActiveUser;
                // Only hosted users carry pending authentication changes. Other user types are
                // ignored.
                if (activeUser != null && activeUser is HostedTeamworkWorkspaceUser)
                {
                    var hostedTeamworkUser = (HostedTeamworkWorkspaceUser)activeUser;
                    if (hostedTeamworkUser.HasAuthenticationUpdates)
                    {
                        // Waits synchronously so the update finishes before shutdown proceeds. Any
                        // error, including one wrapped by Wait, is logged and not rethrown.
                        mSettings.TryUpdateAuthenticationForUserAsync(hostedTeamworkUser).Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating active user");
            }
        }

        private void OnReleaseResourcesMessageHandler()
        {
            ReleaseActiveConnection();
        }

        private void OnBeforeApplicationShuttingDownMessageHandler()
        {
            // The connection is released before shutdown as well as on a resource-release request,
            // and the null check in ReleaseActiveConnection makes the second call a no-op.
            ReleaseActiveConnection();
        }
    }
}
