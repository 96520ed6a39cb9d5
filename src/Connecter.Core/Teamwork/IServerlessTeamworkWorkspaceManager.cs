using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Manages serverless team workspaces, including user limits, a workspace password and the
    /// workspace's users.
    /// </summary>
    public interface IServerlessTeamworkWorkspaceManager : IWorkspaceManager, IWorkspaceBackupper
    {
        /// <summary>
        /// The largest number of users a workspace may have when a user limit applies.
        /// </summary>
        int MaxUsersCount { get; }

        bool IsConnectedToWorkspace(string workspaceFullPath);
        bool FolderContainsValidWorkspace(string workspaceFullPath);
        Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace);

        Task SetStartupWorkspaceAsync(IWorkspace workspace);
        Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync();
        Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath);
        Task<ServerlessWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace);

        /// <summary>
        /// Initializes, if necessary, a new workspace database for the specified directory path.
        /// </summary>
        /// <param name="newWorkspaceFullPath">The new local workspace directory path.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>A Task that can be awaited.</returns>
        Task<IWorkspace> CreateNewWorkspaceAsync(string newWorkspaceFullPath, string userName, string password);

        /// <summary>
        /// Initializes, if necessary, a workspace database for the specified directory path.<para/>
        /// If the user does not exist in the database, a new user entry is created and added to the workspace management database of the folder.
        /// </summary>
        /// <param name="workspaceFullPath">The full path to the local workspace directory.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>An awaitable Task.</returns>
        Task<IWorkspace> ConnectToWorkspaceAsync(string workspaceFullPath, string userName);

        /// <summary>
        /// Disconnects from a workspace and returns the application's active workspace to a fall-back one.<br/>
        /// The specified workspace will no longer be available within the application.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <returns>An awaitable Task.</returns>
        Task DisconnectFromWorkspaceAsync(IWorkspace workspace);

        #region UsersLimit

        Task<bool> HasMaxUsersLimitForWorkspaceAsync(IWorkspace workspace);
        /// <summary>
        /// Takes a path rather than an IWorkspace, so it can be checked before connecting.
        /// </summary>
        Task<bool> IsMaxUsersLimitReachedForWorkspaceAsync(string workspaceFullPath);

        Task RemoveMaxUsersLimitForWorkspaceAsync(IWorkspace workspace);

        #endregion

        #region WorkspacePassword

        Task<bool> HasWorkspacePasswordAsync(IWorkspace workspace);
        Task<bool> CheckWorkspacePasswordAsync(IWorkspace workspace, string workspacePassword);
        /// <summary>
        /// Takes a key as well as the new password, so a change needs more than the new value.
        /// </summary>
        Task<bool> ChangeWorkspacePasswordAsync(IWorkspace workspace, string key, string newPassword);

        #endregion

        #region UsersManagement

        /// <summary>
        /// The parameter name is capitalised as Username, unlike the other parameters.
        /// </summary>
        Task<bool> UserExistsAsync(string workspaceFullPath, string Username);
        Task<IServerlessTeamworkWorkspaceUser> GetCurrentUserForWorkspaceAsync(IWorkspace workspace);

        /// <summary>
        /// The user-management operations that change or list users take the workspace password.
        /// </summary>
        Task<IEnumerable<IServerlessTeamworkWorkspaceUser>> GetWorkspaceUsersAsync(IWorkspace workspace, string workspacePassword);
        Task SetUserNameAsync(IServerlessTeamworkWorkspaceUser user, string newUserName, string workspacePassword);
        Task SetUserRightsAsync(IServerlessTeamworkWorkspaceUser user, TeamworkWorkspaceUserRights newRights, string workspacePassword);
        Task DeleteUserAsync(IServerlessTeamworkWorkspaceUser user, string workspacePassword);

        #endregion
    }

    /// <summary>
    /// MaxUsersLimitReached and UserDoesntExist are separate states that can stop a user from
    /// connecting.
    /// </summary>
    public enum ServerlessWorkspaceStatus
    {
        MissingFromFS,
        Available,
        Corrupted,
        UnathorizedAccessToFolder,
        MaxUsersLimitReached,
        UserDoesntExist
    }
}
