/*
 * An abstract IServerlessTeamworkWorkspaceManager whose members keep no state and return fixed
 * defaults. Properties return the default WorkspaceType and zero, the Try methods set their out
 * workspace to null and return false, plain bool queries return false, and Initialize does
 * nothing. Every Task-returning method returns a null reference rather than a task. No member
 * reads its arguments, including user names and passwords.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Security;
using sybelio;
using sybelio.IO;

namespace Connecter.Teamwork
{
    internal abstract class IServerlessTeamworkWorkspaceManagerContract : IServerlessTeamworkWorkspaceManager
    {
        /// <summary>
        /// default gives the enum value whose underlying number is zero.
        /// </summary>
        public WorkspaceType WorkspaceType => default;

        public double ActivationOrderingPriority => 0;

        public int MaxUsersCount => 0;

        public bool TryActivateStartupWorkspace(out IWorkspace workspace)
        {
            // The out parameter must be assigned before returning, so workspace is set to null
            // alongside the false result; TryGetStartupWorkspace below follows the same pattern.
            workspace = null;
            return false;
        }

        public bool TryGetStartupWorkspace(out IWorkspace workspace)
        {
            workspace = null;
            return false;
        }

        public Task<IEnumerable<IWorkspace>> GetAllWorkspacesAsync()
        {
            return null;
        }

        public void Initialize()
        {
        }

        public Task SetStartupWorkspaceAsync(IWorkspace lastActiveWorkspace)
        {
            return null;
        }

        public Task<IWorkspace> CreateNewWorkspaceAsync(string newSharedWorkspaceFullPath, string userName, string password)
        {
            return null;
        }

        public bool IsConnectedToWorkspace(string workspaceFullPath)
        {
            return false;
        }

        public Task<bool> HasWorkspacePasswordAsync(IWorkspace workspace)
        {
            // Task<bool> methods such as this one return null itself, not a task holding false, so
            // there is no bool result to read.
            return null;
        }

        public Task<IWorkspace> ConnectToWorkspaceAsync(string sharedWorkspaceFullPath, string userName)
        {
            return null;
        }

        public Task<IServerlessTeamworkWorkspaceUser> GetCurrentUserForWorkspaceAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task<IEnumerable<IServerlessTeamworkWorkspaceUser>> GetWorkspaceUsersAsync(IWorkspace workspace, string workspacePassword)
        {
            // workspacePassword is ignored here, as are the passwords taken by the later user and
            // workspace methods.
            return null;
        }

        public Task<bool> UserExistsAsync(string workspaceFullPath, string Username)
        {
            return null;
        }

        public Task SetUserNameAsync(IServerlessTeamworkWorkspaceUser user, string newUserName, string workspacePassword)
        {
            return null;
        }

        public Task SetUserRightsAsync(IServerlessTeamworkWorkspaceUser user, TeamworkWorkspaceUserRights newRights, string workspacePassword)
        {
            return null;
        }

        public Task<bool> CheckWorkspacePasswordAsync(IWorkspace workspace, string workspacePassword)
        {
            return null;
        }

        public bool FolderContainsValidWorkspace(string workspaceFullPath)
        {
            // Returns false for any path, so no folder is reported as holding a valid workspace.
            return false;
        }

        public Task DisconnectFromWorkspaceAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task<IWorkspace> GetWorkspaceAsync(string workspaceFullPath)
        {
            return null;
        }

        public bool HasLastUsedWorkspace()
        {
            // This method and HasConnectionsToWorkspaces both report false unconditionally.
            return false;
        }

        public bool HasConnectionsToWorkspaces()
        {
            return false;
        }

        public Task<ServerlessWorkspaceStatus> GetWorkspaceStatusAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task<bool> HasMaxUsersLimitForWorkspaceAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task RemoveMaxUsersLimitForWorkspaceAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task DeleteUserAsync(IServerlessTeamworkWorkspaceUser user, string workspacePassword)
        {
            return null;
        }

        public Task<bool> IsMaxUsersLimitReachedForWorkspaceAsync(string workspaceFullPath)
        {
            return null;
        }

        public Task<BackupWorkspaceResult> BackupWorkspaceAsync(IWorkspace workspace, FilePath backupFilePath, CancellationToken cancellation)
        {
            // The backup path and cancellation token are not used, and the result is a null task.
            return null;
        }

        public Task<ValidateWorkspaceResult> ValidateWorkspaceAsync(IWorkspace workspace)
        {
            return null;
        }

        public Task<bool> ChangeWorkspacePasswordAsync(IWorkspace workspace, string key, string newPassword)
        {
            // Neither key nor newPassword is read.
            return null;
        }
    } 
}
