/*
 * Initial status given to the login dialog; None is the default value.
 */
namespace Connecter.Services
{
    public enum LoginInitialStatus
    {
        None,
        Failed,
        InvalidUsernameOrPassword
    }
}
