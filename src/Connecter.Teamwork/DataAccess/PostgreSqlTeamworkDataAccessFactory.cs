/*
 * A PostgreSQL data access factory for a hosted workspace. Data providers are resolved from a
 * thread-safe MEF container built over the registered provider types. Database contexts are opened
 * on new connections to the workspace's connection string.
 */
using System.ComponentModel.Composition.Hosting;
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    internal class PostgreSqlTeamworkDataAccessFactory : ITeamworkDataAccessFactory
    {
        private readonly CompositionContainer mContainer;
        private readonly PostgreSqlDatabaseConnectionFactory mFactory;

        private readonly IHostedTeamworkWorkspace mWorkspace;

        public ITeamworkWorkspace Workspace { get { return mWorkspace; } }

        public PostgreSqlTeamworkDataAccessFactory(IHostedTeamworkWorkspace workspace)
        {
            mWorkspace = workspace;
            mFactory = PostgreSqlDatabaseConnectionFactory.Instance;

            var catalog = new TypeCatalog(PostgreSqlDataProvidersTypeRegistry.Types);
            mContainer = new CompositionContainer(catalog, isThreadSafe: true);
        }

        public IDataProvider CreateDataProvider<TDataProvider>(OperationType operation) where TDataProvider : IDataProvider
        {
            // GetExportedValue throws if the container has no export, or more than one export, for
            // the requested type.
            return mContainer.GetExportedValue<TDataProvider>();
        }

        public DatabaseContextBase CreateDatabaseContext(TargetResources targetResources, Connecter.Model.SharedResources sharedResources)
        {
            // Each call creates a new connection and a new context, and the context owns that
            // connection.
            return new HostedWorkspaceMainDatabaseContext(mFactory.CreateConnection(mWorkspace.ConnectionString));
        }
    }
}
