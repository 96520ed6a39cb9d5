using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Members of a serverless teamwork workspace, one TeamworkWorkspaceUserViewModel row per user;
    /// the rows rename and delete their user with the workspace password held here, and Save writes
    /// the write access changed in the rows. The current user's own row cannot be deleted. Public: the users window's presenter (022
    /// TeamworkManagementPresenterService) builds it for the workspace it reads the users of.
    /// </summary>
    public class TeamworkUsersManagementViewModel : BaseViewModel
    {
        private readonly ObservableCollection<TeamworkWorkspaceUserViewModel> mUserViewModels;
        private readonly IServerlessTeamworkWorkspaceManager mTeamworkWorkspaceManager;
        private readonly IMessageDialog mMessageDialog;

        public string WorkspacePassword { get; private set; }

        /// <summary>
        /// The rows the users window lists.
        /// </summary>
        public ObservableCollection<TeamworkWorkspaceUserViewModel> Users { get { return mUserViewModels; } }

        public DelegateCommand SaveUserRightsCommand { get; private set; }

        /// <summary>
        /// Writes the rights of the rows whose write access was changed (ReadWrite with write access,
        /// else Read); each row then shows its user's rights as stored, so a row that failed is
        /// reported and shows its old rights again.
        /// </summary>
        public async Task SaveUserRightsAsync()
        {
            foreach (TeamworkWorkspaceUserViewModel userViewModel in mUserViewModels.Where(u => u.HasUpdates).ToArray())
            {
                try
                {
                    await mTeamworkWorkspaceManager.SetUserRightsAsync(userViewModel.User,
                        userViewModel.HasWriteAccess ? TeamworkWorkspaceUserRights.ReadWrite : TeamworkWorkspaceUserRights.Read, WorkspacePassword);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while changing the rights of user {0}", userViewModel.Username);
                    mMessageDialog.ShowError(e, "Could not change the connection's write access.\nSomething went very wrong ...");
                }
                userViewModel.SyncWithUser();
            }
        }

        public TeamworkUsersManagementViewModel(IEnumerable<IServerlessTeamworkWorkspaceUser> users, IServerlessTeamworkWorkspaceUser currentUser,
                                                string workspacePassword, ITextInputDialog textInputDialogService,
                                                IServerlessTeamworkWorkspaceManager teamworkWorkspaceManager, IMessageDialog messageDialog)
        {
            WorkspacePassword = workspacePassword;
            mTeamworkWorkspaceManager = teamworkWorkspaceManager;
            mMessageDialog = messageDialog;
            SaveUserRightsCommand = new DelegateCommand(() => SaveUserRightsAsync());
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
