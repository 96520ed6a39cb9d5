using System;
using System.ComponentModel.Composition;
using Connecter.Teamwork;
using Connecter.ViewModels;
using Connecter.Views;
using sybelio.Diagnostics;

namespace Connecter.Services
{
    /// <summary>
    /// Asks for the teamwork user (connection name) and the new workspace's password through the
    /// text input dialogs, on the UI thread, and shows a shared workspace's users (connections)
    /// window.
    /// </summary>
    [Export(typeof(ITeamworkManagementPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class TeamworkManagementPresenterService : ITeamworkManagementPresenterService
    {
        readonly IDispatcherService mDispatcher;
        readonly ITextInputDialog mTextInputDialog;
        readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;
        readonly IMessageDialog mMessageDialog;
        readonly Lazy<IServerlessTeamworkWorkspaceManager> mServerlessTeamworkWorkspaceManager;

        [ImportingConstructor]
        public TeamworkManagementPresenterService(IDispatcherService dispatcher,
                                                  ITextInputDialog textInputDialog,
                                                  IMultiFieldTextInputDialog multiFieldTextInputDialog,
                                                  IMessageDialog messageDialog,
                                                  Lazy<IServerlessTeamworkWorkspaceManager> serverlessTeamworkWorkspaceManager)
        {
            mDispatcher = dispatcher;
            mTextInputDialog = textInputDialog;
            mMultiFieldTextInputDialog = multiFieldTextInputDialog;
            mMessageDialog = messageDialog;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        /// <summary>
        /// Reads the workspace's users with its password (asked when the workspace has one; the
        /// manager refuses a wrong one) and shows them in the users window, whose rows rename and
        /// delete their user with that password.
        /// </summary>
        public async void ShowWorkspaceUsersManagementDialog(IWorkspace workspace)
        {
            var manager = mServerlessTeamworkWorkspaceManager.Value;
            try
            {
                string password = string.Empty;
                if (await manager.HasWorkspacePasswordAsync(workspace) && !AskForWorkspacePassword(out password))
                    return;

                var users = await manager.GetWorkspaceUsersAsync(workspace, password);
                var currentUser = await manager.GetCurrentUserForWorkspaceAsync(workspace);

                mDispatcher.Invoke(() =>
                {
                    var view = new TeamworkUsersManagementView();
                    view.DataContext = new TeamworkUsersManagementViewModel(users, currentUser, password, mTextInputDialog, manager, mMessageDialog);
                    new CommonWindow(view).ShowDialog();
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while reading the users of workspace {0}", workspace.DisplayName);
                mMessageDialog.ShowError(ex, "Could not read the workspace connections.");
            }
        }

        private bool AskForWorkspacePassword(out string password)
        {
            bool isConfirmed = false;
            string text = null;
            mDispatcher.Invoke(() =>
            {
                var options = new MultiFieldTextInputDialogOptions();
                ITextField passwordField = options.FieldsList.Fields[0];
                passwordField.Caption = "workspace password";
                passwordField.IsPasswordField = true;
                passwordField.IsVisible = true;

                isConfirmed = mMultiFieldTextInputDialog.ShowDialog(options) == DialogUserChoice.OK;
                text = passwordField.Text;
            });

            password = text ?? string.Empty;
            return isConfirmed;
        }

        public SetupNewWorkspaceDialogResult ShowSetupNewWorkspaceDialog()
        {
            SetupNewWorkspaceDialogResult result = SetupNewWorkspaceDialogResult.Canceled;

            mDispatcher.Invoke(() =>
            {
                var options = new MultiFieldTextInputDialogOptions();
                ITextField userNameField = options.FieldsList.Fields[0];
                ITextField passwordField = options.FieldsList.Fields[1];

                userNameField.Caption = "connection name";
                userNameField.IsVisible = true;

                passwordField.Caption = "workspace password";
                passwordField.IsPasswordField = true;
                passwordField.IsVisible = true;

                if (mMultiFieldTextInputDialog.ShowDialog(options) == DialogUserChoice.OK)
                {
                    result = SetupNewWorkspaceDialogResult.Successful(userNameField.Text, passwordField.Text);
                }
            });

            return result;
        }

        public TeamworkUserDialogResult ShowSetupTeamworkUserDialog()
        {
            TeamworkUserDialogResult result = TeamworkUserDialogResult.Canceled;

            mDispatcher.Invoke(() =>
            {
                TextInputDialogResult dialogResult = mTextInputDialog.ShowDialog(new TextInputDialogOptions("Connection name"));
                if (dialogResult.UserChoice == DialogUserChoice.OK)
                {
                    result = TeamworkUserDialogResult.Successful(dialogResult.Text);
                }
            });

            return result;
        }
    }
}
