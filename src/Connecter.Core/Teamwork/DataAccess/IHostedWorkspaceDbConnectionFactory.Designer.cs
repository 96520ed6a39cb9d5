using System.Data.Common;

namespace Connecter.Teamwork.DataAccess
{
    public interface IHostedWorkspaceDbConnectionFactory
    {
        DbConnection CreateConnection(string nameOrConnectionString);
        DbConnection CreateConnection(IHostedTeamworkWorkspace workspace);
    }
}
