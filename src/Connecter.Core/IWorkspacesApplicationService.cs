/*
 * Application-level workspace actions: log out, switch account, activate a workspace, or activate
 * a hosted teamwork workspace with or without a given workspace and user. Four of the five return
 * WorkspaceActionResult.
 */
using Connecter.Teamwork;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IWorkspacesApplicationService
    {
        Task<WorkspaceActionResult> LogoutAsync();

        Task<WorkspaceActionResult> SwitchAccountAsync();

        Task<WorkspaceActionResult> ActivatekWorkspaceAsync(IWorkspace workspace);

        Task<ActivateHostedTeamworkWorkspaceResult> ActivateHostedTeamworkWorkspaceAsync();

        Task<WorkspaceActionResult> ActivateHostedTeamworkWorkspaceAsync(IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user);
    }
}
