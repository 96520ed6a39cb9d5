using Ixsavo.Model.BusinessObjects;

using Ixsavo.Teamwork;

namespace Ixsavo.Services
{
    /// <summary>
    /// Shows the hosted teamwork login window and returns its result.
    /// </summary>
    public interface IHostedTeamworkLogInPresenterService
    {
        HostedTeamworkLogInWindowResult Show();
    }
}
