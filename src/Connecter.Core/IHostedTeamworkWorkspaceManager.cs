/*
 * Manages hosted teamwork workspaces and their user. It checks a workspace's status; gets, sets or
 * removes the active user; and sets a startup workspace. It also signs users in through Azure or
 * with email and password, and lists a user's workspaces or a workspace's active sessions.
 * GetWorkspacesForUserAsync is the only method that accepts a CancellationToken.
 */
using Connecter.Common;
using Connecter.Teamwork;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IHostedTeamworkWorkspaceManager : IWorkspaceManager
    {
        Task<HostedWorkspaceStatus> GetWorkspaceStatusAsync(IHostedTeamworkWorkspaceUser user, IWorkspace workspace);

        Task<IHostedTeamworkWorkspaceUser> GetActiveUserAsync();

        Task RemoveActiveUserAsync();

        Task SetActiveUserAsync(IHostedTeamworkWorkspaceUser user);

        Task SetStartupWorkspaceAsync(IHostedTeamworkWorkspaceUser user, IWorkspace workspace);

        Task<IHostedTeamworkWorkspaceUser> AuthenticateUserWithAzureAsync();

        Task<IHostedTeamworkWorkspaceUser> AuthenticateUserAsync(string email, string password);

        Task<IEnumerable<IHostedTeamworkWorkspace>> GetWorkspacesForUserAsync(IHostedTeamworkWorkspaceUser user, CancellationToken cancellation);

        Task<GetActiveSessionsResult> GetActiveSessionsForWorkspaceAsync(IHostedTeamworkWorkspace workspace);
    }
}
