using System.Data.Common;

namespace Ixsavo.Teamwork.DataAccess
{
    public interface IHostedWorkspaceDbConnectionFactory
    {
        DbConnection CreateConnection(string nameOrConnectionString);
        DbConnection CreateConnection(IHostedTeamworkWorkspace workspace);
    }
}
