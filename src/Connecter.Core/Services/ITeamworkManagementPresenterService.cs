/*
 * Teamwork dialogs: one manages a workspace's users, and two setup dialogs return either the
 * entered values or a shared canceled result.
 */
namespace Connecter.Services
{
    public interface ITeamworkManagementPresenterService
    {
        void ShowWorkspaceUsersManagementDialog(IWorkspace workspace);

        SetupNewWorkspaceDialogResult ShowSetupNewWorkspaceDialog();

        TeamworkUserDialogResult ShowSetupTeamworkUserDialog();
    }
}
