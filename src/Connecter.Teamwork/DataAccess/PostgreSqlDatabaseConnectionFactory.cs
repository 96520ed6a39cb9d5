/*
 * Opens no connections itself. It only builds Npgsql connections from a connection string or from
 * a hosted workspace's connection string. It serves both Entity Framework and code that imports
 * IHostedWorkspaceDbConnectionFactory through MEF.
 */
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.Entity.Infrastructure;

using Npgsql;

namespace Connecter.Teamwork.DataAccess
{
	[Export(typeof(IHostedWorkspaceDbConnectionFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PostgreSqlDatabaseConnectionFactory
        : IDbConnectionFactory, IHostedWorkspaceDbConnectionFactory
    {
		private static readonly PostgreSqlDatabaseConnectionFactory msInstance = new PostgreSqlDatabaseConnectionFactory();

        /// <summary>
        /// Gives code outside MEF a single shared instance. The type holds no state, so this
        /// instance and one built by MEF behave the same.
        /// </summary>
        public static PostgreSqlDatabaseConnectionFactory Instance
        {
            get
            {
                return msInstance;
            }
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            // The connection is returned unopened; the caller opens and disposes it.
            return new NpgsqlConnection(nameOrConnectionString);
        }

        public DbConnection CreateConnection(IHostedTeamworkWorkspace workspace)
        {
            return CreateConnection(workspace.ConnectionString);
        }
    }
}
