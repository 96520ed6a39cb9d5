using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Teamwork;
using Connecter.DataAccess;

namespace Connecter.Personal
{
    /// <summary>
    /// This class only declares a Code Contracts contract for IPersonalWorkspaceManager. Its
    /// members return placeholder values and are never executed as a real manager.
    /// </summary>
    [ContractClassFor(typeof(IPersonalWorkspaceManager))]
    internal abstract class IPersonalWorkspaceManagerContract : IPersonalWorkspaceManager
    {
        #region Interface IWorkspaceManager

        /// <summary>
        /// The contract fixes the workspace type as Personal for every implementation.
        /// </summary>
        public WorkspaceType WorkspaceType => WorkspaceType.Personal;

        /// <summary>
        /// The placeholder ordering priority is 0 here. Real implementations supply their own
        /// value.
        /// </summary>
        public double ActivationOrderingPriority => 0d;

        /// <summary>
        /// States whether a workspace was loaded at the time when the personal workspace manager has been initialized.
        /// </summary>
        /// <param name="workspace"></param>
        /// <returns>True when a workspace could be loaded at startup, otherwise false.</returns>
        public bool TryActivateStartupWorkspace(out IWorkspace workspace)
        {
            // An out parameter must be assigned before the method returns, which is why it is set
            // to null alongside the false result.
            workspace = null;

            return false;
        }

        /// <summary>
        /// Loads all personal workspaces.
        /// </summary>
        public Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync() => null;

        /// <summary>
        /// Method should be initialzed as soon as possible and is mandatory beside the constructor on how to initialze the class.
        /// </summary>
        public void Initialize()
        { }

        /// <summary>
        /// Save the current personal workspace which the app shows right when the app closes.
        /// </summary>
        /// <param name="lastActiveWorkspace">The last opened workspace.</param>
        public Task SetStartupWorkspaceAsync(IWorkspace lastActiveWorkspace) => null;

        /// <summary>
        /// Disconnect a personal workspace from the app history if the workspace is not used.
        /// </summary>
        /// <param name="workspace">The workspaces that should be disconnected.</param>
        public Task DisconnectFromWorkspaceAsync(IWorkspace workspace) => null;

        #endregion

        #region Interface IPersonalWorkspaceManager

        /// <summary>
        /// Creates a new personal workspace in the given filesystem folder location.
        /// If a new personal workspace was instanciated succesfully, the method SetPersonalWorkspace should be called afterwards to open this new workspace.
        /// </summary>
        /// <param name="workspaceFullPath">The path (containing the folder name) where the new personal workspace should be created.</param>
        /// <param name="windowPosX">The horizontal position of the opening windows. Valid values are between 0 and 7.</param>
        /// <param name="windowPosY">The vertical position of the opening windows. Valid values are between 0 and 4.</param>
        /// <returns>The created workspace if the workspace was created succesfully, otherwise null.</returns>
        public Task<IWorkspace> CreateNewWorkspaceAsync(string workspaceFullPath, int windowPosX, int windowPosY) => null;

        /// <summary>
        /// This mirrors CreateNewWorkspaceAsync for the window position parameters but carries no
        /// contract conditions of its own.
        /// </summary>
        public Task MoveWorkspaceAsync(string currentWorkspaceFullPath, string newWorkspaceFullPath, int windowPosX, int windowPosY) => null;

        /// <summary>
        /// This is a placeholder result. The contract adds no preconditions on the path.
        /// </summary>
        public bool FolderContainsValidWorkspace(string workspaceFullPath) => false;

        /// <summary>
        /// Gets an existing workspace in the given filesystem folder location.
        /// </summary>
        /// <param name="workspaceFullPath">The path (containing the folder name) of the personal workspace.</param>
        /// <returns>The workspace if the workspace was found, otherwise null.</returns>
        public Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath) => null;

        /// <summary>
        /// Gets or sets a value indicating whether there is a single workspace that was last used.
        /// <para>
        /// The last used workspace should not be set to be the startup workspace. The underlying value does not imply that the app restarts with the last used workspace.
        /// </para>
        /// </summary>
        /// <returns>True, if there has been a workspace used before; otherwise false.</returns>
        public bool HasLastUsedWorkspace() => false;

        /// <summary>
        /// Gets a value indicating whether a unfilled or removed workspace reference still exists<para> and is still saved in the app history (cache).</para>
        /// <para>The returned value should not be checked against <see cref="IPersonalWorkspaceManager.HasLastUsedWorkspace"/> to check if there is more than one workspace connection for this manager.</para>
        /// Even though it is possible that no last used workspace is set, there might still a list of connections to other peronal workspaces in the app history.
        /// </summary>
        /// <returns>True, if there exist a connection to personal workspaces at this time; otherwise false.</returns>
        public bool HasConnectionsToWorkspaces() => false;

        /// <summary>
        /// States whether a workspace was loaded at the time when the workspace manager was initialized.
        /// It does not say whether the workspace is stil loaded/open or what state it is in.
        /// </summary>
        /// <param name="workspace">The workspace that was loaded at startup, otherwise null.</param>
        /// <returns>True when a workspace was loaded at startup, otherwise false.</returns>
        public bool TryGetStartupWorkspace(out IWorkspace workspace)
        {
            // The out parameter is set to null so that a false result always comes with a null
            // workspace.
            workspace = null;

            return false;
        }

        /// <summary>
        /// Gets the availability state of the storage location where the personal workspace is located at.
        /// </summary>
        /// <param name="workspace">The workspace for which the storage location state should be checked for availability.</param>
        /// <returns>The availability state.</returns>
        public Task<PersonalWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace) => null;

        /// <summary>
        /// The cancellation token is passed through so that an implementation can abort a
        /// long-running backup.
        /// </summary>
        public Task<BackupWorkspaceResult> BackupWorkspaceAsync(IWorkspace workspace, FilePath backupFilePath, CancellationToken cancellation) => null;

        /// <summary>
        /// This is a placeholder in the contract class and declares no conditions.
        /// </summary>
        public Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace) => null;

        #endregion
    }
}
