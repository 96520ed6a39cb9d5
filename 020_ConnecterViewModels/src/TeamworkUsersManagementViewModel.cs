using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Members of a serverless teamwork workspace, one TeamworkWorkspaceUserViewModel row per user;
    /// the rows rename and delete their user with the workspace password held here. The current
    /// user's own row cannot be deleted. Public: the users window's presenter (022
    /// TeamworkManagementPresenterService) builds it for the workspace it reads the users of.
    /// </summary>
    public class TeamworkUsersManagementViewModel : BaseViewModel
    {
        private readonly ObservableCollection<TeamworkWorkspaceUserViewModel> mUserViewModels;

        public string WorkspacePassword { get; private set; }

        /// <summary>
        /// The rows the users window lists.
        /// </summary>
        public ObservableCollection<TeamworkWorkspaceUserViewModel> Users { get { return mUserViewModels; } }

        public TeamworkUsersManagementViewModel(IEnumerable<IServerlessTeamworkWorkspaceUser> users, IServerlessTeamworkWorkspaceUser currentUser,
                                                string workspacePassword, ITextInputDialog textInputDialogService,
                                                IServerlessTeamworkWorkspaceManager teamworkWorkspaceManager, IMessageDialog messageDialog)
        {
            WorkspacePassword = workspacePassword;
            mUserViewModels = new ObservableCollection<TeamworkWorkspaceUserViewModel>(
                users.Select(user => new TeamworkWorkspaceUserViewModel(this, user, textInputDialogService, teamworkWorkspaceManager,
                                                                        messageDialog, user.Equals(currentUser))));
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
