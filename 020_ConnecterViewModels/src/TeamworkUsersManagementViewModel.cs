using System.Collections.Generic;
using System.Linq;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Members of a serverless teamwork workspace, one TeamworkWorkspaceUserViewModel row per user;
    /// the rows rename and delete their user with the workspace password held here. The current
    /// user's own row cannot be deleted.
    /// </summary>
    internal class TeamworkUsersManagementViewModel : BaseViewModel
    {
        private readonly List<TeamworkWorkspaceUserViewModel> mUserViewModels;

        public string WorkspacePassword { get; private set; }

        public TeamworkUsersManagementViewModel(IEnumerable<IServerlessTeamworkWorkspaceUser> users, IServerlessTeamworkWorkspaceUser currentUser,
                                                string workspacePassword, ITextInputDialog textInputDialogService,
                                                IServerlessTeamworkWorkspaceManager teamworkWorkspaceManager, IMessageDialog messageDialog)
        {
            WorkspacePassword = workspacePassword;
            mUserViewModels = users.Select(user => new TeamworkWorkspaceUserViewModel(this, user, textInputDialogService, teamworkWorkspaceManager,
                                                                                      messageDialog, user.Equals(currentUser))).ToList();
        }

        /// <summary>
        /// Drops the row of a user that has been deleted from the workspace.
        /// </summary>
        public void RemoveUserViewModel(TeamworkWorkspaceUserViewModel userViewModel)
        {
            mUserViewModels.Remove(userViewModel);
        }
    }
}
