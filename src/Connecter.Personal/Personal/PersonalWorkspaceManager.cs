/*
 * Manages personal workspaces kept as folders on disk. It builds workspace objects from paths,
 * keeps the startup workspace and the recent list in a settings provider, and hands validation,
 * creation, moving, backup and startup activation to separate action objects. Most async
 * operations take one AsyncLock, so they run one at a time over the shared settings and file
 * system. One locker holds this process's workspace locks; startup activation receives it, status
 * checks query it, and the application-shutting-down message releases everything it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.Personal;
using Connecter.Model.Workspace.Actions;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;
using IOLocal = System.IO;

namespace Connecter.Personal
{
    /// <summary>
    /// Exported under two contracts with a shared creation policy, so both resolve to one instance
    /// per container and share the locker, the settings and the operations lock.
    /// </summary>
    [Export(typeof(IPersonalWorkspaceManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWorkspaceManager))]
    internal class PersonalWorkspaceManager : IPersonalWorkspaceManager, IWorkspaceBackupper
    {
        #region Readonly & Static Fields

        private readonly IFileSystem mFileSystem;
        private readonly IDispatcherService mDispatcher;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly IPersonalModuleState mPersonalModuleState;
        private readonly IWorkspaceSettingsProviderFactory mWorkspaceSettingsProviderFactory;
        /// <summary>
        /// Records locks this process holds. It is given to ActivateStartupWorkspaceAction, queried
        /// in GetWorkspaceStatusAsync and emptied by the shutdown handler.
        /// </summary>
        private readonly PersonalWorkspaceLocker mPersonalWorkspaceLocker;
        /// <summary>
        /// Serialises the async operations so settings reads and writes and file actions do not
        /// interleave. TryActivateStartupWorkspace, TryGetStartupWorkspace,
        /// FolderContainsValidWorkspace and BackupWorkspaceAsync run without it.
        /// </summary>
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        private readonly PersonalModuleSettingsProvider mPersonalSettingsProvider;

        #endregion

        #region Fields

        private bool mIsInitialized;

        #endregion

        /// <summary>
        /// Leaves 70 characters of headroom under the directory limit. For example, a limit of 248
        /// would allow workspace paths of at most 178 characters. It is recomputed on each access.
        /// </summary>
        private int MaxWorkspaceFullPathLength => PathUtil.MaxDirectoryFullPathLength - 70;

        #region Ctor

        [ImportingConstructor]
        public PersonalWorkspaceManager(IFileSystem fileSystem, IDispatcherService dispatcher,
            IPersonalModuleState personalModuleState, ISettingsManager settingsManager,
            IMessageMediator messageMediator, ICommonSettingsProvider settingsProvider, 
            IWorkspaceSettingsProviderFactory workspaceSettingsProviderFactory)
        {
            mFileSystem = fileSystem;
            mDispatcher = dispatcher;
            mSettingsManager = settingsManager;
            mMessageMediator = messageMediator;
            mPersonalModuleState = personalModuleState;
            mWorkspaceSettingsProviderFactory = workspaceSettingsProviderFactory;

            mPersonalSettingsProvider = new PersonalModuleSettingsProvider(settingsProvider);
            mPersonalWorkspaceLocker = new PersonalWorkspaceLocker();

            // Must run before any member reads the startup or recent paths, since those come from
            // this provider.
            mPersonalSettingsProvider.Initialize(settingsManager.LocalPersonalDataDirectory);

            // Registered so workspace locks are released when the application shuts down.
            mMessageMediator.RegisterHandler("ApplicationIsShuttingDownMessage",
                OnApplicationShuttingDownMessageHandler);
        }

        #endregion

        #region IWorkspaceManager Members

        public WorkspaceType WorkspaceType => WorkspaceType.Personal;

        public double ActivationOrderingPriority => 30;

        /// <summary>
        /// Builds the web products workspace and publishes it. A failure there surfaces as
        /// UnrecoverableException from this call.
        /// </summary>
        public void Initialize()
        {
            InitializeWebProductsWorkspace();
            mIsInitialized = true;
        }

        #endregion

        #region IPersonalWorkspaceManager Members

        public bool HasLastUsedWorkspace()
        {
            return mPersonalSettingsProvider.HasStartupWorkspace;
        }

        public bool HasConnectionsToWorkspaces()
        {
            return mPersonalSettingsProvider.HasRecentWorkspaces;
        }

        /// <summary>
        /// Only checks that default.dcdb exists in the folder. It neither checks locks nor takes
        /// the operations lock.
        /// </summary>
        public bool FolderContainsValidWorkspace(string workspaceFullPath)
        {
            return mFileSystem.FileExists(IOLocal.Path.Combine(workspaceFullPath, "default.dcdb"));
        }

        /// <summary>
        /// Anything that is not an IPersonalWorkspace is rejected with ArgumentException before the
        /// action runs.
        /// </summary>
        public async Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var personalWorkspace = workspace as IPersonalWorkspace;

                if (personalWorkspace == null)
                {
                    throw new ArgumentException(@"Workspace is not supported");
                }

                var actionParams = new ValidatePersonalWorkspaceActionParams(personalWorkspace);
                var action = new ValidatePersonalWorkspaceAction(mFileSystem, actionParams);
                return await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only reads the stored startup path. It returns true even when that folder no longer
        /// exists, because nothing here checks the disk.
        /// </summary>
        public bool TryGetStartupWorkspace(out IWorkspace lastActiveWorkspace)
        {
            lastActiveWorkspace = TryGetLastActiveWorkspace();

            return lastActiveWorkspace != null;
        }

        /// <summary>
        /// Passes the shared locker and settings provider to the action. It returns true whenever
        /// the action yields a workspace.
        /// </summary>
        public bool TryActivateStartupWorkspace(out IWorkspace workspace)
        {
            var action = new ActivateStartupWorkspaceAction(mFileSystem, mPersonalModuleState,
                mWorkspaceSettingsProviderFactory, mPersonalWorkspaceLocker, mPersonalSettingsProvider);

            workspace = action.Execute();

            return workspace != null;
        }
        
        public async Task SetStartupWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Needs the concrete PersonalWorkspace type because IsWorkspaceMissing takes it.
                // Other implementations of the interface are rejected.
                var personalWorkspace = workspace as PersonalWorkspace;

                if (personalWorkspace == null)
                {
                    throw new ArgumentException(@"Invalid workspace type");
                }

                // A missing workspace throws here, so the stored startup path stays unchanged.
                if (IsWorkspaceMissing(personalWorkspace))
                {
                    throw new WorkspaceNotFoundException("Cannot use this workspace for startup workspace. It's missing");
                }

                mPersonalSettingsProvider.StartupWorkspacePath = personalWorkspace.WorkspacePath;
            }
        }

        /// <summary>
        /// Creates the object without checking that the folder or its database exists.
        /// </summary>
        public async Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                return CreateWorkspace(workspaceFullPath.ToDirectoryPath());
            }
        }

        public async Task<PersonalWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var personalWorkspace = workspace as PersonalWorkspace;

                if (personalWorkspace == null)
                {
                    throw new ArgumentException(@"Invalid workspace type");
                }

                // Missing takes precedence over lock state, so a missing workspace is never
                // reported as in use.
                if (IsWorkspaceMissing(personalWorkspace))
                {
                    return PersonalWorkspaceStatus.Missing;
                }

                // A workspace this process already holds a lock on is reported Available, even though a
                // new lock could not be acquired. Only a lock held elsewhere counts as AlreadyInUse.
                if (!mPersonalWorkspaceLocker.HasLock(personalWorkspace) &&
                    !mPersonalWorkspaceLocker.CanAcquireLock(personalWorkspace))
                {
                    return PersonalWorkspaceStatus.AlreadyInUse;
                }

                return PersonalWorkspaceStatus.Available;
            }

        }

        public async Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // ToArray runs the lazy Select while the lock is still held, not later when the
                // caller enumerates.
                return mPersonalSettingsProvider.RecentWorkspacePaths.Select(CreateWorkspace).ToArray();
            }
        }

        public async Task DisconnectFromWorkspaceAsync(IWorkspace workspace)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var personalWorkspace = workspace as IPersonalWorkspace;

                if (personalWorkspace == null)
                {
                    throw new ArgumentException(@"Workspace is not supported");
                }

                // Only removes the path from the recent list. The startup path and any held lock
                // are left as they are.
                mPersonalSettingsProvider.RemoveWorkspacePathFromRecent(personalWorkspace.WorkspacePath);
            }
        }

        public async Task<IWorkspace> CreateNewWorkspaceAsync(string newWorkspaceFullPath, 
            int windowPosX, int windowPosY)
        {
            // Tracked before the lock and the checks, so attempts that later fail are still
            // counted.
            Analytics.TrackFeature(Analytics.Features.Workspace_CreateNewPersonal);

            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Compares the raw string length before converting it to a DirectoryPath.
                if (newWorkspaceFullPath.Length > MaxWorkspaceFullPathLength)
                {
                    throw new UserException($"Cannot create workspace in {newWorkspaceFullPath}. " +
                                            $"Path is longer than {MaxWorkspaceFullPathLength}");
                }

                var newWorkspacePath = newWorkspaceFullPath.ToDirectoryPath();

                var actionParams = new WorkspaceActionParams
                {
                    NewWorkspaceFullPath = newWorkspaceFullPath,
                    SettingsFileFullPath = mPersonalSettingsProvider.SettingsFilePath.FullPath,
                    WindowPosX = windowPosX,
                    WindowPosY = windowPosY
                };

                var action = new CreateNewWorkspaceAction(mFileSystem, actionParams);
                await action.ExecuteAsync().ConfigureAwait(false);

                // Runs only after the action completes. If the action throws, the recent list is
                // not changed.
                mPersonalSettingsProvider.AddWorkspacePathToRecent(newWorkspacePath);
                return CreateWorkspace(newWorkspacePath);
            }
        }

        /// <summary>
        /// Leaves the recent list and the startup path unchanged. The move action receives the
        /// dispatcher and mediator but not the file system.
        /// </summary>
        public async Task MoveWorkspaceAsync(string currentWorkspaceFullPath, 
            string newWorkspaceFullPath, int windowPosX, int windowPosY)
        {
            Analytics.TrackFeature(Analytics.Features.Workspace_Move);

            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Uses the same limit as creation, checked against the destination path only.
                if (newWorkspaceFullPath.Length > MaxWorkspaceFullPathLength)
                {
                    throw new UserException($"Cannot create workspace in {newWorkspaceFullPath}. " +
                                            $"Path is longer than {MaxWorkspaceFullPathLength}");
                }

                var actionParams = new WorkspaceActionParams
                {
                    CurrentWorkspaceFullPath = currentWorkspaceFullPath,
                    NewWorkspaceFullPath = newWorkspaceFullPath,
                    SettingsFileFullPath = mPersonalSettingsProvider.SettingsFilePath.FullPath,
                    WindowPosX = windowPosX,
                    WindowPosY = windowPosY
                };

                var action = new MoveWorkspaceAction(mDispatcher, mMessageMediator, actionParams);

                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The hard cast throws InvalidCastException for non-personal workspaces. Cancellation is
        /// passed through the action parameters.
        /// </summary>
        public async Task<BackupWorkspaceResult> BackupWorkspaceAsync(IWorkspace workspace, 
            FilePath backupFilePath, CancellationToken cancellationToken)
        {
            var action = new BackupWorkspaceAction(mFileSystem, mSettingsManager, 
                new BackupWorkspaceActionParams((IPersonalWorkspace) workspace, backupFilePath, cancellationToken));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        #endregion

        #region Utility Methods
        
        private void InitializeWebProductsWorkspace()
        {
            var workspaceSettingsProvider = mWorkspaceSettingsProviderFactory.CreateProvider();
            // The web products workspace always lives in the "webproducts" child of the
            // application data directory, not in a user-chosen folder.
            var path = mSettingsManager.ApplicationDataDirectory.GetChildDirectoryPath("webproducts");

            var webProductsWorkspace = new PersonalWebProductsWorkspace(workspaceSettingsProvider, path);

            try
            {
                var initializer = new WebProductsPersonalWorkspaceInitializer(mFileSystem, mSettingsManager);
                initializer.InitializeResources(webProductsWorkspace);
            }
            catch (Exception ex)
            {
                var message = $"Error while initializing personal web products workspace {webProductsWorkspace.WorkspacePath}";

                Log.Error(ex, message);
                // Logged, then rethrown wrapped, so the module state and settings manager are not
                // assigned when initialization fails.
                throw new UnrecoverableException(message, ex);
            }

            // Both holders receive the same instance, only after its resources initialized.
            mPersonalModuleState.ActiveWebProductsWorkspace = webProductsWorkspace;
            mSettingsManager.ActiveWebProductsWorkspace = webProductsWorkspace;
        }

        private PersonalWorkspace TryGetLastActiveWorkspace()
        {
            var workspacePath = mPersonalSettingsProvider.StartupWorkspacePath;

            // A null or empty stored path means there is no startup workspace, so the method
            // returns null.
            if (workspacePath.IsNullOrEmpty())
            {
                return null;
            }

            return CreateWorkspace(workspacePath);
        }

        private bool IsWorkspaceMissing(PersonalWorkspace workspace)
        {
            // A workspace counts as missing when either its directory or its main database file is
            // absent.
            return !mFileSystem.DirectoryExists(workspace.WorkspacePath) ||
                   !mFileSystem.FileExists(workspace.MainDatabasePath);
        }

        private PersonalWorkspace CreateWorkspace(DirectoryPath workspacePath)
        {
            // Each call creates a fresh settings provider, so two calls with the same path return
            // distinct workspace objects.
            var workspaceSettingsProvider = mWorkspaceSettingsProviderFactory.CreateProvider();

            return new PersonalWorkspace(workspaceSettingsProvider, workspacePath);
        }

        private void OnApplicationShuttingDownMessageHandler()
        {
            // Every exception is caught and logged so that releasing locks cannot break shutdown.
            try
            {
                // Skips the release call entirely when this process holds no locks.
                if (!mPersonalWorkspaceLocker.HasLocks)
                {
                    return;
                }

                var releaseAllLocksResult = mPersonalWorkspaceLocker.ReleaseAllLocks();

                // Release errors are reported per workspace rather than thrown, so each failed
                // path is logged separately while the others are still released.
                if (releaseAllLocksResult.LockReleaseErrors.Any())
                {
                    foreach (var error in releaseAllLocksResult.LockReleaseErrors)
                    {
                        Log.Error(error.Exception, @"Error while releasing personal workspace lock {0}",
                            error.WorkspacePath.FullPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, @"Error while releasing personal workspace locks");
            }
        }

        #endregion
    }
}
