/*
 * A WPF view model for one serverless teamwork workspace user, shown as an entry in a users
 * management list. The constructor stores its services, makes the entry deletable unless it is the
 * current user, and calls SyncWithUser. The edit and delete commands show dialogs, then call the
 * workspace manager with the password held by the containing view model. A successful delete asks
 * the containing view model to remove this entry. HasUpdates marks a write-access change made
 * since the last sync.
 */
using System;
using System.Windows.Input;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    public class TeamworkWorkspaceUserViewModel : BaseViewModel
    {
        private readonly TeamworkUsersManagementViewModel mContainingVM;
        private readonly IMessageDialog mMessageDialog;
        private readonly ITextInputDialog mTextInputService;
        private readonly IServerlessTeamworkWorkspaceManager mTeamworkWorkspaceManager;

        protected readonly string mUsername;
        protected bool mHasWriteAccess;

        private bool mCanDeleteUser;
        private DelegateCommand mEditUsernameCommand;

        public IServerlessTeamworkWorkspaceUser User {get; private set;}
        public bool HasUpdates {get; private set;}

        /// <summary>
        /// Read from User on every get, so raising "Username" makes bindings fetch the current
        /// value again.
        /// </summary>
        public string Username { get { return User.UserName; } }
        public bool HasWriteAccess
        {
            get { return mHasWriteAccess; }
            set
            {
                // Assigning the current value raises no event and does not set HasUpdates.
                if (mHasWriteAccess == value) return;
                mHasWriteAccess = value;
                OnPropertyChanged("HasWriteAccess");
                HasUpdates = true;
            }
        }

        public bool CanDeleteUser
        {
            get { return mCanDeleteUser; }
            set
            {
                if (mCanDeleteUser == value) return;
                mCanDeleteUser = value;
                OnPropertyChanged("CanDeleteUser");
            }
        }

        #region EditUsernameCommand

        public ICommand EditUsernameCommand { get { return mEditUsernameCommand; } }
        /// <summary>
        /// async void, so failures from the awaited call are caught and shown here and do not reach
        /// the caller.
        /// </summary>
        async void EditUsernameAction()
        {
            TextInputDialogOptions options = new TextInputDialogOptions("Enter a name for the connection.");
            options.InitialText = Username;
            options.TextSelection = new TextSelectionRange(0, Username.Length);
            TextInputDialogResult result = mTextInputService.ShowDialog(options);
            // On cancel, or on empty text, the manager is not called and the name is left as it
            // is.
            if (result.UserChoice == DialogUserChoice.Cancel || StringUtil.IsNullOrEmpty(result.Text))
                return;
            try
            {
                // The workspace password is read from the containing view model at the time of
                // each call.
                await mTeamworkWorkspaceManager.SetUserNameAsync(User, result.Text, mContainingVM.WorkspacePassword);
                OnPropertyChanged("Username");
            }
            catch (Exception e)
            {
                Log.Error(e, "Edit member's name failed for " + User.UserName);
                mMessageDialog.ShowError(e, "Could not edit connection.\nSomething went very wrong ...");
            }
        }
        #endregion

        #region DeleteUserCommand

        public DelegateCommand DeleteUserCommand { get; private set; }
        async void DeleteUserCommandAction()
        {
            // The command is built without a can-execute check, so the current user is stopped
            // here instead.
            if (CanDeleteUser == false)
                return;

            var confirmResult = await mMessageDialog.ShowQuestionAsync("Are you sure you want to delete this connection?", "Yes, Delete", "No", false, "Cancel");
            // Only an explicit Yes goes on; No, Cancel or any other result leaves the user in
            // place.
            if (confirmResult != MessageDialogResult.Yes)
                return;
            
            try
            {
                await mTeamworkWorkspaceManager.DeleteUserAsync(User, mContainingVM.WorkspacePassword);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while deleting user {0}", Username);
                mMessageDialog.ShowError(e, "Could not delete connection.\nSomething went very wrong ...");
                // Returning here keeps the entry in the list when the delete fails.
                return;
            }
            mContainingVM.RemoveUserViewModel(this);
        }
        #endregion

        public TeamworkWorkspaceUserViewModel(TeamworkUsersManagementViewModel containingVM,
                                              IServerlessTeamworkWorkspaceUser user, ITextInputDialog textInputDialogService,
                                              IServerlessTeamworkWorkspaceManager teamworkWorkspaceManager,
                                              IMessageDialog messageDialog, bool isCurrentUser)
        {
            mContainingVM = containingVM;
            User = user;
            mTextInputService = textInputDialogService;
            mTeamworkWorkspaceManager = teamworkWorkspaceManager;
            mMessageDialog = messageDialog;
            // Set through the field, so no CanDeleteUser change event is raised during
            // construction.
            mCanDeleteUser = !isCurrentUser;

            // Runs before the commands are created and raises the HasWriteAccess change once the
            // value differs.
            SyncWithUser();

            mEditUsernameCommand = new DelegateCommand(EditUsernameAction);
            DeleteUserCommand = new DelegateCommand(DeleteUserCommandAction);
        }

        /// <summary>
        /// Loads write access from User's rights and marks the entry as unchanged.
        /// </summary>
        public void SyncWithUser()
        {
            // Write access is read from the ReadWrite rights (the write bit with read); Read alone does
            // not give it.
            HasWriteAccess = User.UserRights.HasFlag(TeamworkWorkspaceUserRights.ReadWrite);
            // Must follow the assignment, because the HasWriteAccess setter sets HasUpdates to
            // true whenever the value changes.
            HasUpdates = false;
        }
    }
}
