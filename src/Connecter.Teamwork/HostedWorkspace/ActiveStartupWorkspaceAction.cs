/*
 * Opens a hosted teamwork workspace at startup. It loads cached user, workspace and permission
 * data from settings, refreshes that data from the server, and then either throws a workspace
 * exception or prepares the workspace and registers an active connection. ExecuteAsync fixes the
 * order: cached data first, then server status, then the not-available branch or the available
 * branch. The private fields carry permissions, custom permissions, the account limit and the
 * server's workspace info between these steps. Any difference found is written back to settings as
 * new startup data. After success, ActiveConnection, User, Workspace and Configuration hold the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class ActiveStartupWorkspaceAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly HostedTeamworkSettings mSettings;
        private readonly string mApplicationGuid;
        private readonly Version mApplicationVersion;
        private Permissions mPermissions;
        /// <summary>
        /// Starts as NotAccessible and is replaced only by the server's status or by the fallback
        /// in TryGetWorkspaceAndAccountStateFromApiAsync.
        /// </summary>
        private HostedWorkspaceStatus mWorkspaceStatus;
        private IEnumerable<CustomPermissionsInfo> mCustomPermissions;
        private WorkspaceInfo mWorkspaceInfoFromServer;

        /// <summary>
        /// Comes from cached startup data, is replaced by the server's max_accounts when they
        /// differ, and is passed on to the active connection.
        /// </summary>
        private int mMaxAccounts = 0;

        public HostedWorkspaceActiveConnection ActiveConnection { get; private set; }

        public HostedTeamworkWorkspaceUser User { get; private set; }

        public HostedTeamworkWorkspace Workspace { get; private set; }

        public HostedWorkspaceConfiguration Configuration { get; private set; }

        public ActiveStartupWorkspaceAction(IFileSystem fileSystem, HostedTeamworkSettings settings, string applicationGuid, Version applicationVersion)
        {
            mSettings = settings;
            mFileSystem = fileSystem;
            mApplicationGuid = applicationGuid;
            mApplicationVersion = applicationVersion;
            mPermissions = Permissions.None;
            mWorkspaceStatus = HostedWorkspaceStatus.NotAccessible;
            mCustomPermissions = Enumerable.Empty<CustomPermissionsInfo>();
        }

        public async Task<bool> ExecuteAsync()
        {
            // Returns false without calling the server when settings hold no startup data, so User
            // and Workspace are set before any later step reads them.
            bool startupDataLoaded = await TryLoadStartupDataAsync().ConfigureAwait(false);
            if (!startupDataLoaded)
            {
                return false;
            }
            await TryGetWorkspaceAndAccountStateFromApiAsync().ConfigureAwait(false);
            // Every non-Available status ends in an exception, so the available branch below runs
            // only for Available.
            if (mWorkspaceStatus != HostedWorkspaceStatus.Available)
            {
                HandleWorkspaceNotAvailableAndThrowException();
            }

            return await HandleWorkspaceAvailable().ConfigureAwait(false);
        }

        private async Task<bool> TryLoadStartupDataAsync()
        {
            var loadResult = await mSettings.TryLoadStartupDataAsync().ConfigureAwait(false);
            if (!loadResult.HasStartupData)
            {
                return false;
            }
            // These are values cached from an earlier session; the server call may still replace
            // permissions, custom permissions, max accounts and the user name.
            this.User = loadResult.User;
            this.Workspace = loadResult.Workspace;
            this.mPermissions = loadResult.Permissions;
            this.mCustomPermissions = loadResult.CustomPermissions;
            this.mMaxAccounts = loadResult.MaxAccounts;
            return true;
        }

        private async Task TryGetWorkspaceAndAccountStateFromApiAsync()
        {
            try
            {
                await GetWorkspaceAndAccountStateFromApiAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while trying to get workspace status for user {0}", User.Email);
                // Only authentication failures stop startup. Any other error sets the status to
                // Available, so startup continues on the cached data with mWorkspaceInfoFromServer
                // left null.
                if (e is AuthenticationException)
                {
                    throw new WorkspaceAccessException("Cannot acces this workspace. The user is not authorized", e);
                }
                mWorkspaceStatus = HostedWorkspaceStatus.Available;
            }
        }

        private async Task GetWorkspaceAndAccountStateFromApiAsync()
        {
            var userStatus = await ConnecterAppApi.GetWorkspaceStatusAsync(User, Workspace).ConfigureAwait(false);
            // Captured before the overwrite so the comparison further down checks the server value
            // against the cached one.
            Permissions previousPermissions = this.mPermissions;
            mWorkspaceStatus = userStatus.Status;
            this.mPermissions = userStatus.Permissions;
            this.mWorkspaceInfoFromServer = userStatus.Workspace;
            

            bool startupDataHasChanged = false;
            // A null list from the server keeps the cached custom permissions. SequenceEqual
            // compares in order, so the same items in another order still count as a change.
            if (userStatus.CustomPermissions != null &&
                !userStatus.CustomPermissions.SequenceEqual(mCustomPermissions))
            {
                mCustomPermissions = userStatus.CustomPermissions;
                startupDataHasChanged = true;
            }

            // account-info can be null when server is not up-to-date
            if (userStatus.account_info != null && !string.Equals(User.Name, userStatus.account_info.name))
            {
                User.Name = userStatus.account_info.name;
                startupDataHasChanged = true;
            }

            // For example, a cached Read with a server ReadWrite sets the flag, and the new
            // permission is persisted.
            if (userStatus.Permissions != previousPermissions)
            {
                startupDataHasChanged = true;
            }

            if (this.mMaxAccounts != userStatus.max_accounts)
            {
                this.mMaxAccounts = userStatus.max_accounts;
                startupDataHasChanged = true;
            }

            // Settings are written once, with all updated values, only when at least one of the
            // checks above found a difference.
            if (startupDataHasChanged)
            {
                StartupData startupData = StartupData.Create(User, Workspace, userStatus.Permissions, mCustomPermissions, this.mMaxAccounts);
                mSettings.SetStartupData(startupData);
            }
        }

        private async Task<bool> HandleWorkspaceAvailable()
        {
            // Runs before the database check so Workspace already carries the server's database
            // name and credentials; its own errors are only logged.
            TryUpdateStartupData();

            // Normal flow for access to workspace is to update access location using the information
            // provided in the UI (sent to the server). But in this case we can talk directly with the
            // database
            bool databaseWorkspaceIsAccessible = PostgresDbService.IsWorkspaceAccessible(Workspace);
            if (!databaseWorkspaceIsAccessible)
            {
                throw new WorkspaceNotAccessibleException("Workspace is not accessbile");
            }

            await HostedTeamworkWorkspaceInitializer.CheckWorkspaceCompatibilityAndPerformUpdatesAsync(Workspace).ConfigureAwait(false);
            // Not awaited: message processing continues in the background, startup does not wait
            // for it, and its errors are only logged.
            HostedTeamworkWorkspaceMessageProcessor.ProcessWorkspaceMessagesAsync(User, Workspace).ContinueOnDefaultContext().OnError((ex) =>
            {
                Log.Error(ex, "Error while processing workspace messages");
            });

            // Order matters: CreateHostedWorkspaceConfiguration reads ActiveConnection.ID, so it
            // must follow TryAddActiveConnectionToWorkspace.
            var initializer = new WorkspaceResourceInitializer(mFileSystem);
            initializer.InitializeLocalCacheDatabases(Workspace);
            TryAddActiveConnectionToWorkspace();
            CreateHostedWorkspaceConfiguration();

            return true;
        }


        private void HandleWorkspaceNotAvailableAndThrowException()
        {
            // Every branch throws. Deleted also removes the local workspace directory and its
            // stored path before throwing.
            if (mWorkspaceStatus == HostedWorkspaceStatus.SubscriptionExpired)
            {
                throw new WorkspaceAccessException(string.Format("Workspace is not available to {0}. Subscription expired", User.Email));
            }
            else if (mWorkspaceStatus == HostedWorkspaceStatus.NotAccessible)
            {
                throw new WorkspaceAccessException(string.Format("Workspace is not available to {0}", User.Email));
            }
            else if (mWorkspaceStatus == HostedWorkspaceStatus.Deleted)
            {
                DeleteLocalResourceForWorkspace(Workspace);
                throw new WorkspaceNotFoundException(string.Format("Cannot connect to workspace {0}, it's deleted", Workspace.Location));
            }
            else
            {
                throw new ArgumentException(string.Format("Unsupported status {0}", mWorkspaceStatus));
            }
        }

        private void TryUpdateStartupData()
        {
            try
            {
                // Null when the server call failed and the status fell back to Available, in which
                // case the cached database name and credentials stay in use.
                if (mWorkspaceInfoFromServer == null)
                {
                    Log.Warn("Cannot check for changes in credentials. Server didn't return a workspace info");
                    return;
                }

                bool changed = false;

                if (!string.Equals(Workspace.DatabaseName, mWorkspaceInfoFromServer.GetDatabaseName()))
                {
                    changed = true;
                    Workspace.ChangeDatabaseName(mWorkspaceInfoFromServer.GetDatabaseName());
                }

                var oldCredentials = Workspace.LoginCredentials;
                // Built from the server info with the settings' PasswordEntropy, then compared
                // with the current credentials via Equals.
                var newCredentials = TeamworkServerLoginCredentialsFactory.FromWorkspaceInfo(mWorkspaceInfoFromServer, mSettings.PasswordEntropy);

                if (!oldCredentials.Equals(newCredentials))
                {
                    Workspace.ChangeCredentials(newCredentials);
                    changed = true;
                }


                // Persists the renamed database or new credentials together with the current
                // permissions, custom permissions and max accounts.
                if (changed)
                {
                    StartupData startupData = StartupData.Create(User, Workspace, mPermissions, mCustomPermissions, this.mMaxAccounts);
                    mSettings.SetStartupData(startupData);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while checking credentials");
            }
        }

        private void TryAddActiveConnectionToWorkspace()
        {
            var connection = new HostedWorkspaceActiveConnection(mApplicationGuid, mApplicationVersion.ToString(), mSettings.ActiveConnectionExpirationPeriodInMinutes, this.Workspace, this.User, this.mMaxAccounts);
            // WorkspaceAccessException from Connect passes through unchanged. Any other exception
            // is logged and replaced by WorkspaceNotAccessibleException. ActiveConnection is
            // assigned only after Connect returns.
            try
            {
                connection.Connect();
            }
            catch (WorkspaceAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while trying to verify connection to the workspace");
                throw new WorkspaceNotAccessibleException("Workspace is not accessbile");
            }
            this.ActiveConnection = connection;
        }

        private void CreateHostedWorkspaceConfiguration()
        {
            // Read and ReadWrite map directly. Any other value, including None, becomes Custom
            // with the Guids of mCustomPermissions, which is an empty array when there are none.
            if (mPermissions == Permissions.ReadWrite)
            {
                this.Configuration = new HostedWorkspaceConfiguration(ActiveConnection.ID, WorkspaceAccessPermissions.ReadWrite);
            }
            else if (mPermissions == Permissions.Read)
            {
                this.Configuration = new HostedWorkspaceConfiguration(ActiveConnection.ID, WorkspaceAccessPermissions.ReadOnly);
            }
            else
            {
                this.Configuration = new HostedWorkspaceConfiguration(ActiveConnection.ID, WorkspaceAccessPermissions.Custom, mCustomPermissions.Select(p => p.Guid).ToArray());
            }
        }

        private void DeleteLocalResourceForWorkspace(HostedTeamworkWorkspace workspace)
        {
            // Removes the workspace's local directory, then drops its stored local path from
            // settings by workspace Guid.
            mFileSystem.DeleteDirectory(workspace.LocalWorkspacePath.FullPath, false, false);
            mSettings.RemoveLocalWorkspaceFullPath(workspace.Guid);
        }
    }
}
