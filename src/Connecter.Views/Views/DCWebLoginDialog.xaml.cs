using System.Windows;
using Connecter.Controls;
using Connecter.Services;

namespace Connecter.Views
{
    /// <summary>
    /// Sign-in dialog for the store account. It opens with the message of the earlier attempt's
    /// outcome, if any.
    /// </summary>
    public partial class DCWebLoginDialog : WebLoginDialog
    {
        public DCWebLoginDialog(LoginInitialStatus loginInitialStatus)
        {
            InitializeComponent();

            StatusMessage = GetStatusMessage(loginInitialStatus);
            StatusTextBlock.Text = StatusMessage;
            StatusTextBlock.Visibility = string.IsNullOrEmpty(StatusMessage) ? Visibility.Collapsed : Visibility.Visible;
            Loaded += (s, e) => UsernameTextBox.Focus();
        }

        public string StatusMessage { get; private set; }

        private static string GetStatusMessage(LoginInitialStatus loginInitialStatus)
        {
            switch (loginInitialStatus)
            {
                case LoginInitialStatus.Failed:
                    return "Sign in failed. Please try again.";
                case LoginInitialStatus.InvalidUsernameOrPassword:
                    return "Invalid username or password.";
            }
            return string.Empty;
        }

        private void OnSignInButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            SignIn(UsernameTextBox.Text, PasswordBox.Password);
        }

        private void OnCancelButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
    }
}
