/*
 * Shows a hosted teamwork login window synchronously and returns the window's result.
 */
using Connecter.Model.BusinessObjects;

using Connecter.Teamwork;

namespace Connecter.Services
{
    public interface IHostedTeamworkLogInPresenterService
    {
        HostedTeamworkLogInWindowResult Show();
    }
}
