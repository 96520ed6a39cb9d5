using Connecter.IO;
using sybelio.IO;
using System;
using Connecter.Teamwork.Serverless.DataAccess;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Sets <see cref="IServerlessTeamworkWorkspace"/> to be loaded at app startup.
    /// </summary>
    internal class SetStartupServerlessWorkspaceAction
    {
        /// <summary>
        /// File system where to search.
        /// </summary>
        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// Provider of data for workspace connections.
        /// </summary>
        private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;

        /// <summary>
        /// Provider of data for currently active workspace connections.
        /// </summary>
        private readonly IActiveWorkspaceConnectionsDataProvider mActiveConnectionsDataProvider;

        /// <summary>
        /// GUID of application being executed.
        /// </summary>
        private readonly Guid mApplicationGUID;

        /// <summary>
        /// Workspace to set.
        /// </summary>
        private readonly IServerlessTeamworkWorkspace mWorkspace;

        /// <summary>
        /// Initializes new instance of <see cref="SetStartupServerlessWorkspaceAction"/> class.
        /// </summary>
        /// <param name="fileSystem">File system where to search.</param>
        /// <param name="connectionsDataProvider">Provider of connections for workspaces.</param>
        /// <param name="activeConnectionsDataProvider">Provider of active workspace connections.</param>
        /// <param name="prms">Action parameters.</param>
        public SetStartupServerlessWorkspaceAction(IFileSystem fileSystem, IWorkspaceConnectionsDataProvider connectionsDataProvider, IActiveWorkspaceConnectionsDataProvider activeConnectionsDataProvider, SetStartupServerlessWorkspaceActionParams prms)
        {
            mFileSystem = fileSystem;
            mConnectionsDataProvider = connectionsDataProvider;
            mActiveConnectionsDataProvider = activeConnectionsDataProvider;
            mWorkspace = prms.Workspace;
            mApplicationGUID = prms.ApplicationGUID;
        }

        /// <summary>
        /// Asynchronously executes action - sets startup workspace.
        /// </summary>
        /// <returns>Task executed.</returns>
        public Task ExecuteAsync()
        {
            // The checks run in this order on a worker thread: a missing workspace or a full user
            // limit throws before the last active connection is changed, and the exception
            // surfaces through the returned task.
            return Task.Run(() =>
            {
                ValidateWorkspaceIsNotMissing();
                ValidateMaxUsersLimitIsNotReached();
                SetLastActiveConnection();
            });
        }

        /// <summary>
        /// Validates that workspace is not missing.
        /// </summary>
        private void ValidateWorkspaceIsNotMissing()
        {
            if (IsWorkspaceMissing())
            {
                throw new WorkspaceNotFoundException("Cannot use this workspace for startup workspace. It's missing");
            }
        }

        /// <summary>
        /// Validates that maximum users limit is not yet reached.
        /// </summary>
        /// <exception cref="WorkspaceUsersLimitReachedException">When limit is reached.</exception>
        private void ValidateMaxUsersLimitIsNotReached()
        {
            // The application GUID is passed along with the path so the provider can tell this
            // application's own connection apart from the others when counting free slots.
            if (!mActiveConnectionsDataProvider.HasAvailableUserSlots(mWorkspace.WorkspacePath, mApplicationGUID))
            {
                throw new WorkspaceUsersLimitReachedException();
            }
        }

        /// <summary>
        /// Sets last active connection for the workspace.
        /// </summary>
        private void SetLastActiveConnection()
        {
            // The workspace must already have a saved connection; this action only marks an
            // existing one as last active and never creates one.
            TeamworkWorkspaceConnection connection = null;

            // get connection that's saved in database
            if (!mConnectionsDataProvider.TryGet(mWorkspace.WorkspacePath, out connection))
            {
                throw new UserException(string.Format("Cannot activate workspace {0}, there is no connection avalable for it", mWorkspace.WorkspacePath));
            }

            // set up in data
            mConnectionsDataProvider.SetLastActiveConnection(connection);
        }

        /// <summary>
        /// Determines if workspace is missing on the disk.
        /// </summary>
        /// <returns>True if missing.</returns>
        private bool IsWorkspaceMissing()
        {
            // A workspace counts as missing when either its folder or its main database file is
            // absent, so a folder without its database is rejected too.
            return !mFileSystem.DirectoryExists(mWorkspace.WorkspacePath) || !mFileSystem.FileExists(mWorkspace.MainDatabasePath);
        }
    }
} // namespace Connecter.Teamwork.Serverless
