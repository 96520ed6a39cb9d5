/*
 * Manages serverless teamwork workspaces: ones whose shared data lives in a directory, each paired
 * with a local workspace directory, with no server involved. It creates, connects, activates,
 * validates, backs up and disconnects these workspaces, and manages their passwords, user limits
 * and users. Most operations are delegated to one-shot action objects built from the injected
 * providers. The async operations run one at a time under mOperationsLock. Initialize must run
 * before any method that reads mApplicationGUID. User objects are kept in a cache keyed by
 * workspace path, so repeated lookups return the same instances, which are refreshed from storage
 * on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Teamwork.Serverless.DataAccess;
using Connecter.Threading;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Exported under both contracts with a shared creation policy, so one instance serves both
    /// imports and its lock, cache and active connection are shared by every consumer.
    /// </summary>
    [Export(typeof(IServerlessTeamworkWorkspaceManager)), 
     Export(typeof(IWorkspaceManager)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal class ServerlessTeamworkWorkspaceManager : IServerlessTeamworkWorkspaceManager, IWorkspaceManager, IWorkspaceBackupper, IWorkspaceFactory
    {
        #region Consts

        /// <summary>
        /// Name of the child directory, under the local teamwork data directory, that holds local
        /// workspace directories.
        /// </summary>
        private const string LocalWorkspacesDirectoryPath = "local_workspaces";
        /// <summary>
        /// Section identifier passed to the shared settings provider for every workspace built by
        /// CreateWorkspace.
        /// </summary>
        private const string WorkspaceSharedSettingsSctionID = "179a39de-05b0-47c2-a4a2-80e5fba0eafd";

        #endregion
        #region Data members

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly ITeamworkModuleState mTeamworkModuleState;

        private readonly IWorkspaceMetadataProvider mWorkspaceMetadataProvider;
        private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;
        private readonly IWorkspaceSettingsProviderFactory mWorkspaceSettingsProviderFactory;
        private readonly IActiveWorkspaceConnectionsDataProvider mActiveConnectionDataProvider;
        private readonly IServerlessTeamworkSharedSettingsProviderFactory mServerlessTeamworkSharedSettingsProviderFactory;

        /// <summary>
        /// These three helpers are built in the constructor over the same file system rather than
        /// injected, and are handed to the action objects below.
        /// </summary>
        private readonly TeamworkWorkspaceUpdater mWorkspaceUpdater;
        private readonly TeamworkWorkspaceResourceInitializer mWorkspaceResourceInitializer;
        private readonly TeamworkWorkspaceUsersDataProvider mWorkspaceUsersDataProvider;

        /// <summary>
        /// Serializes the async operations, so two of them never read or write workspace metadata
        /// or user records at once. The synchronous methods do not take it.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        /// <summary>
        /// Users cached per workspace directory path; handing back the cached instances keeps an
        /// object a caller already holds in step with storage after each read.
        /// </summary>
        private readonly WeakReferencesCollectionCache<DirectoryPath, ServerlessTeamworkWorkspaceUser> mUsersCache;
        private readonly DirectoryPath mLocalWorkspacesDirectoryPath;
        private bool mIsInitialized;
        /// <summary>
        /// Assigned only in Initialize; used to find the current application's user record and
        /// connection slot.
        /// </summary>
        private Guid mApplicationGUID;
        /// <summary>
        /// Set only by a successful TryActivateStartupWorkspace and disposed on application
        /// shutdown.
        /// </summary>
        private IDisposable mActiveConnection;

        #endregion
        #region Properties

        public WorkspaceType WorkspaceType
        {
            get { return WorkspaceType.Teamwork; }
        }

        public double ActivationOrderingPriority
        {
            get { return 20.0; }
        }

        /// <summary>
        /// Used by IsMaxUsersLimitReachedForWorkspaceAsync as the user count at which a limited
        /// workspace counts as full.
        /// </summary>
        public int MaxUsersCount
        {
            get { return 5; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Composition supplies every dependency; messageMediator is used only here, to subscribe
        /// to shutdown, and is not stored.
        /// </summary>
        [ImportingConstructor]
        public ServerlessTeamworkWorkspaceManager(IFileSystem fileSystem, ISettingsManager settingsManager, IMessageMediator messageMediator, 
            ITeamworkModuleState teamworkModuleState, IWorkspaceMetadataProvider workspaceMetadataProvider, IWorkspaceConnectionsDataProvider connectionsDataProvider,
            IWorkspaceSettingsProviderFactory workspaceSettingsProviderFactory, IActiveWorkspaceConnectionsDataProvider activeWorkspaceConnectionsDataProvider, 
            IServerlessTeamworkSharedSettingsProviderFactory serverlessTeamworkSharedSettingsProviderFactory)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mTeamworkModuleState = teamworkModuleState;

            mConnectionsDataProvider = connectionsDataProvider;
            mWorkspaceMetadataProvider = workspaceMetadataProvider;
            mWorkspaceSettingsProviderFactory = workspaceSettingsProviderFactory;
            mActiveConnectionDataProvider = activeWorkspaceConnectionsDataProvider;
            mServerlessTeamworkSharedSettingsProviderFactory = serverlessTeamworkSharedSettingsProviderFactory;

            // Computed once; GenerateNewLocalWorkspaceFullPath creates new local workspace paths
            // under this directory.
            mLocalWorkspacesDirectoryPath = mSettingsManager.LocalTeamworkDataDirectory.GetChildDirectoryPath(LocalWorkspacesDirectoryPath);
            mWorkspaceUsersDataProvider = new TeamworkWorkspaceUsersDataProvider(mFileSystem);
            mWorkspaceResourceInitializer = new TeamworkWorkspaceResourceInitializer(mFileSystem);
            mWorkspaceUpdater = new TeamworkWorkspaceUpdater(mFileSystem, mWorkspaceMetadataProvider);
            mUsersCache = new WeakReferencesCollectionCache<DirectoryPath, ServerlessTeamworkWorkspaceUser>();
        
            // The handler is registered by message name, so the shutdown cleanup runs only if a
            // message with exactly this name is published.
            messageMediator.RegisterHandler("BeforeApplicationShutDownMessage", OnBeforeApplicationShuttingDownMessageHandler); 
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the module's application GUID. If parsing fails the error is logged and rethrown,
        /// mApplicationGUID stays unassigned and mIsInitialized stays false.
        /// </summary>
        public void Initialize()
        {
            try
            {
                mApplicationGUID = Guid.Parse(mTeamworkModuleState.ApplicationGUID);
                mIsInitialized = true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while initializing teamwork");
                throw;
            }
        }

        /// <summary>
        /// True when the connections store has a last active connection; nothing is opened or
        /// checked on disk.
        /// </summary>
        public bool HasLastUsedWorkspace()
        {
            TeamworkWorkspaceConnection connection = null;
            return mConnectionsDataProvider.TryGetLastActiveConnection(out connection);
        }

        public bool HasConnectionsToWorkspaces()
        {
            return mConnectionsDataProvider.GetAll().Any();
        }

        /// <summary>
        /// Needs both a connection record for the path and a user record for this application in
        /// that workspace; a connection whose user was deleted yields false.
        /// </summary>
        public bool IsConnectedToWorkspace(string workspaceFullPath)
        {
            DirectoryPath workspacePath = workspaceFullPath.ToDirectoryPath();
            return mConnectionsDataProvider.Exists(workspacePath) && mWorkspaceUsersDataProvider.ExistsForApplication(workspacePath, mApplicationGUID);
        }

        /// <summary>
        /// Builds the workspace object for the last active connection without activating it or
        /// checking that its files exist; returns false when there is no such connection.
        /// </summary>
        public bool TryGetStartupWorkspace(out IWorkspace workspace)
        {
            workspace = null;
            TeamworkWorkspaceConnection connection = null;
            if (mConnectionsDataProvider.TryGetLastActiveConnection(out connection))
                workspace = CreateWorkspace(connection.SharedWorkspaceFullPath.ToDirectoryPath(), connection.LocalWorkspaceFullPath.ToDirectoryPath());

            return workspace != null;
        }

        /// <summary>
        /// Runs the startup activation action without taking mOperationsLock. On success it stores
        /// the returned connection for disposal at shutdown and seeds the user cache with the
        /// returned user, so later GetCurrentUserForWorkspaceAsync calls return that same instance.
        /// </summary>
        public bool TryActivateStartupWorkspace(out IWorkspace workspace)
        {
            ActivateStartupServerlessWorkspaceAction action = new ActivateStartupServerlessWorkspaceAction(mFileSystem, this, mTeamworkModuleState,
                mWorkspaceUpdater, mConnectionsDataProvider, mWorkspaceMetadataProvider, mActiveConnectionDataProvider, mWorkspaceResourceInitializer, mWorkspaceUsersDataProvider);

            ActivateStartupServerlessWorkspaceActionResult result = action.Execute();
            if (!result.WorkspaceNotAvailable)
            {
                mActiveConnection = result.ActiveConnection;
                // AddItemLocking is used because this method does not hold the cache lock. The
                // cast requires the action to return the concrete user type.
                mUsersCache.AddItemLocking(result.Workspace.WorkspacePath, (ServerlessTeamworkWorkspaceUser)result.User);
                workspace = result.Workspace;
                return true;
            }

            workspace = null;
            return false;
        }

        /// <summary>
        /// Checks only whether the folder already holds shared workspace resources; no connection
        /// or user is required.
        /// </summary>
        public bool FolderContainsValidWorkspace(string workspaceFullPath)
        {
            return mWorkspaceResourceInitializer.CheckFolderForExistingSharedResources(workspaceFullPath.ToDirectoryPath());
        }

        /// <summary>
        /// Rejects workspaces that are not serverless with ArgumentException. The validation runs
        /// with CancellationToken.None, so it cannot be cancelled once started.
        /// </summary>
        public async Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = workspace as IServerlessTeamworkWorkspace;
                if (serverlessWorkspace == null)
                    throw new ArgumentException("Workspace is not supported");

                ValidateServerlessTeamworkWorkspaceActionParams actionParams = new ValidateServerlessTeamworkWorkspaceActionParams(serverlessWorkspace, CancellationToken.None);
                ValidateServerlessTeamworkWorkspaceAction action = new ValidateServerlessTeamworkWorkspaceAction(mFileSystem, actionParams);

                return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Casts directly, so a non-serverless workspace throws InvalidCastException instead of the
        /// ArgumentException other methods raise.
        /// </summary>
        public async Task SetStartupWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                SetStartupServerlessWorkspaceAction action = new SetStartupServerlessWorkspaceAction(mFileSystem, mConnectionsDataProvider, mActiveConnectionDataProvider,
                    new SetStartupServerlessWorkspaceActionParams(mApplicationGUID, (IServerlessTeamworkWorkspace)workspace));

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// ToArray forces the deferred Select to run while the lock is still held; without it the
        /// workspaces would be built when the caller enumerates, after the lock is released.
        /// Workspaces are built from stored connections only, and none is checked on disk.
        /// </summary>
        public async Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                return mConnectionsDataProvider.GetAll().Select(connection => CreateWorkspace(connection.SharedWorkspaceFullPath.ToDirectoryPath(), connection.LocalWorkspaceFullPath.ToDirectoryPath())).ToArray();
            }
        }

        /// <summary>
        /// Looks the connection up by the given path and throws WorkspaceException when none is
        /// stored.
        /// </summary>
        public async Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                TeamworkWorkspaceConnection connection = null;
                if (mConnectionsDataProvider.TryGet(workspaceFullPath.ToDirectoryPath(), out connection))
                    return CreateWorkspace(connection.SharedWorkspaceFullPath.ToDirectoryPath(), connection.LocalWorkspaceFullPath.ToDirectoryPath());

                throw new WorkspaceException(string.Format("No valid connections are available for {0}", workspaceFullPath));
            }
        }

        /// <summary>
        /// Returns the first problem found, in this order: missing files, access denied, no user
        /// for this application, no free user slot, unreadable metadata. For example, a workspace
        /// whose directory exists but whose main database file is gone returns MissingFromFS before
        /// any metadata is opened. The workspace must be the concrete ServerlessTeamworkWorkspace,
        /// because the missing check casts to it.
        /// </summary>
        public async Task<ServerlessWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;
                DirectoryPath workspacePath = serverlessWorkspace.WorkspacePath;

                try
                {
                    // Check first if the workspace is missing to avoid suffering a delay on the rest of the checks (related to loading and opening databases)
                    if (IsWorkspaceMissing((ServerlessTeamworkWorkspace) workspace))
                        return ServerlessWorkspaceStatus.MissingFromFS;
                }
                catch (UnauthorizedAccessException e)
                {
                    // Only UnauthorizedAccessException is turned into a status here; any other
                    // exception from the missing check reaches the caller.
                    Log.Error(e, "Error while trying to check that workspace {0} is missing", workspacePath);
                    return ServerlessWorkspaceStatus.UnathorizedAccessToFolder;
                }

                try
                {
                    // Any exception from these two reads, such as an unreadable store, is reported
                    // as Corrupted rather than rethrown.
                    if (!mWorkspaceUsersDataProvider.ExistsForApplication(workspacePath, mApplicationGUID))
                        return ServerlessWorkspaceStatus.UserDoesntExist;

                    if (!mActiveConnectionDataProvider.HasAvailableUserSlots(workspacePath, mApplicationGUID))
                        return ServerlessWorkspaceStatus.MaxUsersLimitReached;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error while trying to read workspace metadata for {0}", workspacePath);
                    return ServerlessWorkspaceStatus.Corrupted;
                }
                
                return ServerlessWorkspaceStatus.Available;
            }
        }

        public async Task<IWorkspace> CreateNewWorkspaceAsync(string directoryFullPath, string userName, string workspacePassword)
        {
            // Tracked before the lock is taken, so the feature is counted even when creation later
            // fails.
            Analytics.TrackFeature(Analytics.Features.Workspace_CreateNewTeamwork);

            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                // The application GUID is parsed again from the module state instead of read from
                // mApplicationGUID, so this call does not rely on Initialize having run; a
                // malformed value throws FormatException. The new workspace is stamped with the
                // updater's current workspace version.
                CreateNewServerlessTeamworkWorkspaceAction action = new CreateNewServerlessTeamworkWorkspaceAction(mFileSystem, this, mWorkspaceMetadataProvider, mConnectionsDataProvider,
                    mWorkspaceResourceInitializer, mWorkspaceUsersDataProvider, new CreateNewServerlessTeamworkWorkspaceActionParams(directoryFullPath.ToDirectoryPath(),
                    userName, workspacePassword, Guid.Parse(mTeamworkModuleState.ApplicationGUID), mWorkspaceUpdater.CurrentWorkspaceVersion));

                return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public async Task<IWorkspace> ConnectToWorkspaceAsync(string directoryFullPath, string userName)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                // Like creation, reads the application GUID straight from the module state. `this`
                // is passed so the action can build the workspace object; CreateWorkspace does not
                // take mOperationsLock, so calling it while the lock is held does not wait on it.
                ConnectToServerlessTeamworkWorkspaceAction action = new ConnectToServerlessTeamworkWorkspaceAction(mFileSystem, this, mWorkspaceMetadataProvider, mConnectionsDataProvider,
                    mWorkspaceUsersDataProvider, mWorkspaceResourceInitializer, new ConnectToServerlessTeamworkWorkspaceActionParams(directoryFullPath.ToDirectoryPath(),
                    userName, Guid.Parse(mTeamworkModuleState.ApplicationGUID)));

                return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Rejects non-serverless workspaces with ArgumentException, then removes the connection
        /// and user data through the disconnect action.
        /// </summary>
        public async Task DisconnectFromWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace ServerlessTeamworkWorkspace = workspace as IServerlessTeamworkWorkspace;
                if (ServerlessTeamworkWorkspace == null)
                    throw new ArgumentException("Workspace is not supported");

                DisconnectFromWorkspaceAction action = new DisconnectFromWorkspaceAction(mFileSystem, mConnectionsDataProvider, mWorkspaceUsersDataProvider,
                    new DisconnectFromWorkspaceActionParams(mApplicationGUID, ServerlessTeamworkWorkspace));

                await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Builds the workspace object from the two paths with a fresh local settings provider and
        /// a shared settings provider rooted at the shared path. Nothing on disk is checked or
        /// created here.
        /// </summary>
        public ServerlessTeamworkWorkspace CreateWorkspace(DirectoryPath sharedWorkspacePath, DirectoryPath localWorkspacePath)
        {
            IWorkspaceSettingsProvider localSettingsProvider = mWorkspaceSettingsProviderFactory.CreateProvider();
            ServerlessTeamworkWorkspace workspace = new ServerlessTeamworkWorkspace(localSettingsProvider, mServerlessTeamworkSharedSettingsProviderFactory.CreateSettingsProvider(sharedWorkspacePath, WorkspaceSharedSettingsSctionID), sharedWorkspacePath, localWorkspacePath,
                mTeamworkModuleState.ApplicationGUID);
            return workspace;
        }

        /// <summary>
        /// The cancellation token is handed to the backup action; the lock wait itself does not
        /// observe it.
        /// </summary>
        public async Task<BackupWorkspaceResult> BackupWorkspaceAsync(IWorkspace workspace, FilePath backupFilePath, CancellationToken cancellation)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = workspace as IServerlessTeamworkWorkspace;
                if (serverlessWorkspace == null)
                    throw new ArgumentException("Workspace is not supported");

                BackupWorkspaceActionParams actionParams = new BackupWorkspaceActionParams(serverlessWorkspace, backupFilePath, cancellation);
                BackupWorkspaceAction action = new BackupWorkspaceAction(mFileSystem, mSettingsManager, actionParams);

                return await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Reports whether the workspace metadata carries a user limit flag, not whether the limit
        /// has been reached.
        /// </summary>
        public async Task<bool> HasMaxUsersLimitForWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = workspace as IServerlessTeamworkWorkspace;
                if (serverlessWorkspace == null)
                    throw new ArgumentException("Workspace type is not valid");

                return mWorkspaceMetadataProvider.HasMaxUsersLimit(serverlessWorkspace.WorkspacePath);
            }
        }

        /// <summary>
        /// Full only when the limit flag is set and the user count reaches MaxUsersCount. With the
        /// flag set, 5 users gives 5 &gt;= 5, true, and 4 users gives false. With the flag cleared
        /// the result is false at any count, and the user count is not read.
        /// </summary>
        public async Task<bool> IsMaxUsersLimitReachedForWorkspaceAsync(string workspaceFullPath)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                DirectoryPath serverlessWorkspacePath = workspaceFullPath.ToDirectoryPath();
                return mWorkspaceMetadataProvider.HasMaxUsersLimit(serverlessWorkspacePath) && (mWorkspaceUsersDataProvider.GetUsersCount(serverlessWorkspacePath) >= MaxUsersCount);
            }
        }

        /// <summary>
        /// Rejects non-serverless workspaces with ArgumentException, then clears the limit flag in
        /// the workspace metadata.
        /// </summary>
        public async Task RemoveMaxUsersLimitForWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = workspace as IServerlessTeamworkWorkspace;
                if (serverlessWorkspace == null)
                    throw new ArgumentException("Workspace type is not valid");

                 mWorkspaceMetadataProvider.RemoveMaxUsersLimit(serverlessWorkspace.WorkspacePath);
            }
        }

        /// <summary>
        /// Casts directly, so a non-serverless workspace throws InvalidCastException.
        /// </summary>
        public async Task<bool> HasWorkspacePasswordAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;
                return mWorkspaceMetadataProvider.HasPassword(serverlessWorkspace.WorkspacePath);
            }
        }

        /// <summary>
        /// Delegates the comparison to the metadata provider; no password state is cached here.
        /// </summary>
        public async Task<bool> CheckWorkspacePasswordAsync(IWorkspace workspace, string workspacePassword)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;
                return mWorkspaceMetadataProvider.CheckPassword(serverlessWorkspace.WorkspacePath, workspacePassword);
            }
        }

        /// <summary>
        /// The password is set only when key is non-empty and has GUID format; any other key
        /// returns false without taking the lock or touching metadata. The key's value is not
        /// otherwise compared, and true is returned once SetPassword returns.
        /// </summary>
        public async Task<bool> ChangeWorkspacePasswordAsync(IWorkspace workspace, string key, string newPassword)
        {
            if (key.IsNotNullOrEmpty() && key.IsValidGuid())
            {
                using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    IServerlessTeamworkWorkspace serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;
                    mWorkspaceMetadataProvider.SetPassword(serverlessWorkspace.WorkspacePath, newPassword);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the workspace's stored user records for the given name.
        /// </summary>
        public async Task<bool> UserExistsAsync(string workspaceFullPath, string userName)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                return mWorkspaceUsersDataProvider.ExistsWithUserName(workspaceFullPath.ToDirectoryPath(), userName);
            }
        }

        /// <summary>
        /// Storage is read on every call. When a cached user exists it is updated from storage and
        /// returned, so callers keep one shared instance. Otherwise the storage object is cached
        /// and returned. Any exception, including the ArgumentException for an unsupported
        /// workspace, reaches the caller wrapped in UserException.
        /// </summary>
        public async Task<IServerlessTeamworkWorkspaceUser> GetCurrentUserForWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                try
                {
                    // The cache lock is taken inside mOperationsLock, the same order as in
                    // GetWorkspaceUsersAsync and DeleteUserAsync.
                    using (mUsersCache.AcquireLock())
                    {
                        IServerlessTeamworkWorkspace serverlessWorkspace = workspace as IServerlessTeamworkWorkspace;
                        if (serverlessWorkspace == null)
                            throw new ArgumentException("Workspace is not supported");

                        IEnumerable<ServerlessTeamworkWorkspaceUser> cachedUsers = mUsersCache.GetItems(serverlessWorkspace.WorkspacePath);
                        ServerlessTeamworkWorkspaceUser cachedUser = cachedUsers.FirstOrDefault(u => u.ApplicationGUID == mApplicationGUID);
                        ServerlessTeamworkWorkspaceUser userFromStorage = mWorkspaceUsersDataProvider.GetForApplication(serverlessWorkspace.WorkspacePath, mApplicationGUID);

                        if (cachedUser != null)
                        {
                            cachedUser.SyncWith(userFromStorage);
                            return cachedUser;
                        }
                        else
                        {
                            mUsersCache.AddItem(serverlessWorkspace.WorkspacePath, userFromStorage);
                            return userFromStorage;
                        }
                    }
                }
                catch (Exception exception)
                {
                    throw new UserException("Error while trying to get current user for workspace", exception);
                }
            }
        }

        /// <summary>
        /// A wrong password throws before the try block, so it arrives as a plain UserException and
        /// is not wrapped. The returned list follows storage: a cached user with no stored record
        /// is left out.
        /// </summary>
        public async Task<IEnumerable<IServerlessTeamworkWorkspaceUser>> GetWorkspaceUsersAsync(IWorkspace workspace, string workspacePassword)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                IServerlessTeamworkWorkspace serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;

                if (mWorkspaceMetadataProvider.HasPassword(serverlessWorkspace.WorkspacePath) && !mWorkspaceMetadataProvider.CheckPassword(serverlessWorkspace.WorkspacePath, workspacePassword))
                    throw new UserException("Invalid password");

                try
                {
                    List<ServerlessTeamworkWorkspaceUser> users = new List<ServerlessTeamworkWorkspaceUser>();
                    using (mUsersCache.AcquireLock())
                    {
                        IEnumerable<ServerlessTeamworkWorkspaceUser> cachedUsers = mUsersCache.GetItems(serverlessWorkspace.WorkspacePath);
                        IEnumerable<ServerlessTeamworkWorkspaceUser> usersFromStorage = mWorkspaceUsersDataProvider.GetAll(serverlessWorkspace.WorkspacePath);

                        // The application has cached users
                        if (cachedUsers.Any())
                        {
                            foreach (ServerlessTeamworkWorkspaceUser userFromStorage in usersFromStorage)
                            {
                                ServerlessTeamworkWorkspaceUser cachedUser = cachedUsers.FirstOrDefault(u => u.ApplicationGUID == userFromStorage.ApplicationGUID);
                                if (cachedUser != null) // User is cached so we need to sync it 
                                {
                                    cachedUser.SyncWith(userFromStorage);                                                                                                            
                                    users.Add(cachedUser);
                                }
                                else // User is not cached so add to cache
                                {
                                    users.Add(userFromStorage);                                    
                                    mUsersCache.AddItem(serverlessWorkspace.WorkspacePath, userFromStorage);
                                }
                            }
                        }
                        else if(usersFromStorage.Any()) // No users are cached, so simply add the users we got from the storage
                        {
                            users.AddRange(usersFromStorage);
                            mUsersCache.AddItems(serverlessWorkspace.WorkspacePath, usersFromStorage);

                        }
                        return users;
                    }
                }
                catch (Exception exception)
                {

                    throw new UserException("Error while trying to get current workspace users", exception);
                }

            }
        }

        /// <summary>
        /// The name is changed on the object before persisting, and the old name is restored if
        /// Update throws, so a cached instance never keeps a name that storage lacks.
        /// </summary>
        public async Task SetUserNameAsync(IServerlessTeamworkWorkspaceUser workspaceUser, string newUserName, string workspacePassword)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                if (newUserName.IsNullOrEmpty())
                    throw new ArgumentException("Username cannot be empty");

                ServerlessTeamworkWorkspaceUser user = (ServerlessTeamworkWorkspaceUser)workspaceUser;
                // Throws WorkspaceAccessException when the workspace has a password and this one
                // does not match; with no password set, any value passes.
                ValidateWorkspacePassword(user, workspacePassword);

                string oldUserName = user.UserName;
                user.UserName = newUserName;
                try
                {
                    mWorkspaceUsersDataProvider.Update(user);                    
                }
                catch (Exception exception)
                {
                    user.UserName = oldUserName;
                    // Built after the rollback, so the message carries the previous name.
                    throw new UserException(string.Format("Error while updating user name for {0}", user.UserName), exception);
                }
            }
        }

        /// <summary>
        /// Same change, persist and roll back sequence as SetUserNameAsync, applied to the rights
        /// value.
        /// </summary>
        public async Task SetUserRightsAsync(IServerlessTeamworkWorkspaceUser workspaceUser, TeamworkWorkspaceUserRights newRights, string workspacePassword)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                ServerlessTeamworkWorkspaceUser user = (ServerlessTeamworkWorkspaceUser)workspaceUser;
                ValidateWorkspacePassword(user, workspacePassword);

                TeamworkWorkspaceUserRights oldRights = user.UserRights;
                user.UserRights = newRights;
                try
                {
                    mWorkspaceUsersDataProvider.Update(user);                    
                }
                catch (Exception exception)
                {
                    user.UserRights = oldRights;
                    throw new UserException(string.Format("Error while updating user rights for {0}", user.UserName), exception);
                }
            }
        }

        /// <summary>
        /// Storage is changed first; if Delete throws, the cache is left untouched.
        /// </summary>
        public async Task DeleteUserAsync(IServerlessTeamworkWorkspaceUser workspaceUser, string workspacePassword)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                ServerlessTeamworkWorkspaceUser user = (ServerlessTeamworkWorkspaceUser)workspaceUser;
                ValidateWorkspacePassword(user, workspacePassword);
                mWorkspaceUsersDataProvider.Delete(user);
                                
                using (mUsersCache.AcquireLock())
                {
                    // The entry is removed by the deleted user's workspace path; no other user is
                    // touched here.
                    mUsersCache.RemoveItem(user.WorkspacePath);   
                }
            }
        }        

        #endregion

        #region Utilities

        /// <summary>
        /// Does not take mOperationsLock, so an action already holding the lock can call it without
        /// waiting.
        /// </summary>
        public DirectoryPath GenerateNewLocalWorkspaceFullPath()
        {
            GenerateNewLocalWorkspaceFullPathAction action = new GenerateNewLocalWorkspaceFullPathAction(mFileSystem, mConnectionsDataProvider, 
                new GenerateNewLocalWorkspaceFullPathActionParams(mLocalWorkspacesDirectoryPath));
            return action.Execute();
        }

        /// <summary>
        /// A workspace counts as missing when its directory is gone or when the directory exists
        /// but its main database file does not. These two checks run before any database is opened.
        /// </summary>
        private bool IsWorkspaceMissing(ServerlessTeamworkWorkspace workspace)
        {
            return !mFileSystem.DirectoryExists(workspace.WorkspacePath) || !mFileSystem.FileExists(workspace.MainDatabasePath);
        }

        /// <summary>
        /// Shared by the user-changing methods; it runs before anything is modified, so a failed
        /// check leaves the user object and storage as they were.
        /// </summary>
        private void ValidateWorkspacePassword(ServerlessTeamworkWorkspaceUser user, string workspacePassword)
        {
            if (mWorkspaceMetadataProvider.HasPassword(user.WorkspacePath) && !mWorkspaceMetadataProvider.CheckPassword(user.WorkspacePath, workspacePassword))
                throw new WorkspaceAccessException("Invalid workspace password");
        }

        /// <summary>
        /// Errors from disposing are logged and swallowed so that shutdown goes on. The field is
        /// not cleared, so a second shutdown message disposes the same object again.
        /// </summary>
        private void OnBeforeApplicationShuttingDownMessageHandler()
        {
            try
            {
                if (mActiveConnection != null)
                    mActiveConnection.Dispose();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while removing active connection");
            }
        }

        #endregion
    }
}
