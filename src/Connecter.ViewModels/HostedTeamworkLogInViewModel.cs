/*
 * Backs a login dialog that lets the user choose between account credentials and Azure ID sign-in,
 * recording the choice in AuthenticationType before closing the window. The constructor sets
 * AuthenticationType to None, and within this class it changes only when a command completes, so a
 * window closed by other means keeps None. Email and Password are plain properties read only by
 * the credentials command.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("HostedTeamworkLogInViewModel")]
    public class HostedTeamworkLogInViewModel : WindowAwareViewModelBase, IHostedTeamworkLogInViewModel
    {
        private readonly IMessageDialog mMessageDialog;
        private DelegateCommand mLogInConnecterServerAccountCommand;
        private DelegateCommand mLogInAzureIDCommand;

        public UserAuthenticationType AuthenticationType { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public ICommand LogInConnecterServerAccountCommand
        {
            get { return mLogInConnecterServerAccountCommand; }
        }

        private void LogInConnecterServerAccountAction()
        {
            // Email is checked before Password, so with both empty only the email error shows. On
            // either error the window stays open and AuthenticationType keeps its value.
            if (StringUtil.IsNullOrEmpty(Email))
            {
                mMessageDialog.ShowErrorAsync("Email cannot be empty");
                return;
            }
            if (StringUtil.IsNullOrEmpty(Password))
            {
                mMessageDialog.ShowErrorAsync("Password cannot be empty");
                return;
            }
            AuthenticationType = UserAuthenticationType.UserCredentials;
            CloseWindow();
        }

        public ICommand LogInAzureIDCommand
        {
            get { return mLogInAzureIDCommand; }
        }

        private void LogInAzureIDAction()
        {
            AuthenticationType = UserAuthenticationType.AzureID;
            CloseWindow();
        }

        [ImportingConstructor]
        public HostedTeamworkLogInViewModel(IMessageDialog messageDialog)
        {
            mMessageDialog = messageDialog;
            AuthenticationType = UserAuthenticationType.None;
            // The commands are built here because the ICommand getters only return these fields.
            mLogInConnecterServerAccountCommand = new DelegateCommand(LogInConnecterServerAccountAction);
            mLogInAzureIDCommand = new DelegateCommand(LogInAzureIDAction);
        }
    }
}
