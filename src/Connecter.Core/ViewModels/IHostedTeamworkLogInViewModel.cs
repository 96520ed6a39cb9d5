/*
 * The authentication type, email and password entered in this log-in view.
 */
using Connecter.Services;

namespace Connecter.ViewModels
{
    public interface IHostedTeamworkLogInViewModel
    {
        UserAuthenticationType AuthenticationType { get; }
        string Email { get; }
        string Password { get; }
    }
}
