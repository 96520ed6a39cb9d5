using System;
using System.ComponentModel.Composition;

namespace Connecter.Services
{
    /// <summary>
    /// Asks for the teamwork user (connection name) and the new workspace's password through the
    /// text input dialogs, on the UI thread.
    /// </summary>
    [Export(typeof(ITeamworkManagementPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class TeamworkManagementPresenterService : ITeamworkManagementPresenterService
    {
        readonly IDispatcherService mDispatcher;
        readonly ITextInputDialog mTextInputDialog;
        readonly IMultiFieldTextInputDialog mMultiFieldTextInputDialog;

        [ImportingConstructor]
        public TeamworkManagementPresenterService(IDispatcherService dispatcher,
                                                  ITextInputDialog textInputDialog,
                                                  IMultiFieldTextInputDialog multiFieldTextInputDialog)
        {
            mDispatcher = dispatcher;
            mTextInputDialog = textInputDialog;
            mMultiFieldTextInputDialog = multiFieldTextInputDialog;
        }

        public void ShowWorkspaceUsersManagementDialog(IWorkspace workspace)
        {
            throw new NotSupportedException("There is no workspace users management dialog (no view or view model for it).");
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
