/*
 * Shows a login dialog that starts from a given initial status and returns its outcome.
 */
namespace Connecter.Services
{
    public interface IDCLoginDialogPresenterService : IContextAware
    {
        LoginResult Show(LoginInitialStatus loginInitialStatus);
    }
}
