using System.Windows;
using System.Windows.Input;
using sybelio.api.Rest;
using Connecter.Services;

namespace Connecter.Controls
{
    /// <summary>
    /// Base of the sign-in dialogs: shown modally by <see cref="ShowLoginDialog"/>, which gives
    /// the entered credentials when the user signs in and <see cref="LoginResult.Canceled"/> when
    /// the dialog is closed any other way.
    /// </summary>
    public class WebLoginDialog : ChromelessWindow
    {
        private LoginResult mLoginResult = LoginResult.Canceled;

        public WebLoginDialog()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => Close()));
        }

        public LoginResult ShowLoginDialog()
        {
            mLoginResult = LoginResult.Canceled;
            ShowDialog();
            return mLoginResult;
        }

        /// <summary>
        /// Ends the dialog with the given credentials as its result.
        /// </summary>
        protected void SignIn(string username, string password)
        {
            mLoginResult = LoginResult.Successful(new UserCredentials(username, password));
            DialogResult = true;
        }

        /// <summary>
        /// Ends the dialog without credentials.
        /// </summary>
        protected void Cancel()
        {
            mLoginResult = LoginResult.Canceled;
            DialogResult = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
