/*
 * Holds the email and password that AuthenticateUserWithCredentialsAction validates and sends,
 * both fixed once constructed.
 */
namespace Connecter.ViewModels.Workspaces
{
    class AuthenticateUserWithCredentialsActionParams
    {
        public string Email { get; private set; }

        public string Password { get; private set; }

        public AuthenticateUserWithCredentialsActionParams(
            string email, string password)
        {
            Email = email;
            Password = password;
        }
    }
}
