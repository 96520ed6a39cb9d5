/*
 * Two login states. NotLoggedIn is zero, so it is the default value.
 */
namespace Connecter
{
    public enum ActivateWorkspaceUserLoginStatus
    {
        NotLoggedIn,
        LoggedIn,
    }
}
