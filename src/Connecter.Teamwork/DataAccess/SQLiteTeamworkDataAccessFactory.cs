/*
 * Builds data access for a serverless workspace on SQLite files. Provider requests resolve the
 * requested interface through a MEF container built from a fixed type registry, and each context
 * request opens a new connection to the file for the given target resource. Four target resources
 * are supported, and each maps to its own database path on the workspace.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// File-based factory: each target resource has its own SQLite file under the workspace.
    /// </summary>
    internal class SQLiteTeamworkDataAccessFactory : ITeamworkDataAccessFactory
    {
        private readonly CompositionContainer mContainer;
        private readonly SQLiteConnectionFactory mFactory;

        private readonly IServerlessTeamworkWorkspace mWorkspace;

        public ITeamworkWorkspace Workspace { get { return mWorkspace; } }

        public SQLiteTeamworkDataAccessFactory(IServerlessTeamworkWorkspace workspace)
        {
            mWorkspace = workspace;
            mFactory = SQLiteConnectionFactory.Instance;

            var catalog = new TypeCatalog(SQLiteDataProvidersTypeRegistry.Types);
            // The thread-safe flag lets several threads request providers from the same container
            // at once.
            mContainer = new CompositionContainer(catalog, isThreadSafe: true);
        }

        public IDataProvider CreateDataProvider<TDataProvider>(OperationType operation) where TDataProvider : IDataProvider
        {
            // The operation argument does not affect which provider is returned.
            return mContainer.GetExportedValue<TDataProvider>();
        }

        public DatabaseContextBase CreateDatabaseContext(TargetResources targetResources, Connecter.Model.SharedResources sharedResources)
        {
            // Any TargetResources value not listed here throws ArgumentException.
            if (targetResources == TargetResources.ItemsTagsRepositories) return new MainDatabaseContext(mWorkspace, mFactory.CreateConnection(mWorkspace.MainDatabasePath.FullPath), sharedResources);
            // The local and events contexts get only a connection, while the main and
            // shared-attributes contexts also receive the workspace and shared resources.
            if (targetResources == TargetResources.LocalDatabase) return new LocalDatabaseContext(mFactory.CreateConnection(mWorkspace.LocalDatabasePath.FullPath));
            if (targetResources == TargetResources.SharedAttributes) return new SharedAttibutesDatabaseContext(mWorkspace, mFactory.CreateConnection(mWorkspace.SharedAttributesDatabasePath.FullPath), sharedResources);
            if (targetResources == TargetResources.WorkspaceEvents) return new WorkspaceEventsDatabaseContext(mFactory.CreateConnection(mWorkspace.WorkspaceEventsDatabasePath.FullPath));

            throw new ArgumentException(string.Format("no context found for {0}", targetResources));
        }
    }
}
