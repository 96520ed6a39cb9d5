using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

using Connecter.IO;

namespace Connecter.Personal
{
    /// <summary>
    /// Manages personal workspaces, including backups through IWorkspaceBackupper.
    /// </summary>
    public interface IPersonalWorkspaceManager : IWorkspaceManager, IWorkspaceBackupper
    {
        /// <summary>
        /// A synchronous check on a folder path, unlike the asynchronous status queries.
        /// </summary>
        bool FolderContainsValidWorkspace(string workspaceFullPath);
        Task<PersonalWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace);

        Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath);
        
        Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync();
        Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace);

        /// <summary>
        /// Marks which workspace is used at startup.
        /// </summary>
        Task SetStartupWorkspaceAsync(IWorkspace workspace);
        /// <summary>
        /// Initializes, if necessary, a new workspace and the database for the specified directory path.
        /// </summary>
        /// <param name="newWorkspaceFullPath">The new local workspace directory path.</param>
        /// <param name="windowPosX">The x-coordinate of the top-left corner of the main window.</param>
        /// <param name="windowPosY">The y-coordinate of the top-left corner of the main window.</param>
        /// <returns>A Task that can be awaited.</returns>
        Task<IWorkspace> CreateNewWorkspaceAsync(string newWorkspaceFullPath, int windowPosX, int windowPosY);

        /// <summary>
        /// Moves an existing workspace to a new location. After the asynchronous operation the
        /// workspace will be set as the application's current workspace of the provided directory.
        /// </summary>
        /// <param name="currentWorkspaceFullPath">The current workspace directory path.</param>
        /// <param name="newWorkspaceFullPath">The new desired workspace directory path.</param>
        /// <param name="windowPosX">The x-coordinate of the top-left corner of the main window.</param>
        /// <param name="windowPosY">The y-coordinate of the top-left corner of the main window.</param>
        /// <returns>A Task that can be awaited.</returns>
        Task MoveWorkspaceAsync(string currentWorkspaceFullPath, string newWorkspaceFullPath, int windowPosX,
            int windowPosY);

        /// <summary>
        /// Disconnects the given workspace from the application.
        /// </summary>
        Task DisconnectFromWorkspaceAsync(IWorkspace workspace);
    }

    /// <summary>
    /// Availability of a personal workspace. AlreadyInUse is distinct from Missing.
    /// </summary>
    public enum PersonalWorkspaceStatus
    {
        Available,
        Missing,
        AlreadyInUse //Possible if the workspace is on a cloud drive
    }
}
