/*
 * Base class for query and command contexts that hands out data providers from the factory. It
 * records each provider it hands out and the object context behind it. Derived contexts use these
 * records to save every context touched and to end each provider's operation.
 */
using Connecter.DataAccess;
using System.Collections.Generic;

namespace Connecter.Personal.DataAccess
{
    public abstract class WorkspaceContextBase
    {
        /// <summary>
        /// Sets, so a provider or object context handed out several times is recorded once, and
        /// Dispose or SaveChanges visit it only once.
        /// </summary>
        private HashSet<IWorkspaceDataProvider> mProviders;
        private readonly IDataProviderFactory mDataProviderFactory;
        private readonly HashSet<IWorkspaceDatabaseContext> mObjectContexts;

        protected IEnumerable<IWorkspaceDataProvider> Providers { get { return mProviders; } }

        protected IDataProviderFactory DataProviderFactory { get { return mDataProviderFactory; } }

        protected IEnumerable<IWorkspaceDatabaseContext> ObjectContexts { get { return mObjectContexts; } }

        public WorkspaceContextBase (IDataProviderFactory objectContextFactory)
        {
            mDataProviderFactory = objectContextFactory;
            mProviders = new HashSet<IWorkspaceDataProvider>();
            mObjectContexts = new HashSet<IWorkspaceDatabaseContext>();
        }

        protected TDataProvider GetDataProviderCore<TDataProvider>() where TDataProvider : class, IDataProvider
        {
            var dataProvider = mDataProviderFactory.GetDataProvider<TDataProvider>();

            // Assumes every provider from the factory implements IWorkspaceDataProvider, since its
            // ObjectContext is read below without a null check.
            var workspaceDataProvider = dataProvider as IWorkspaceDataProvider;

            // Remember the ObjectContext managed by this provider,
            // needed for 'SaveChanges' later

            mObjectContexts.Add(workspaceDataProvider.ObjectContext);

            // OperationStarted is called each time a provider is requested, even when the set
            // already holds it.
            workspaceDataProvider.OperationStarted();

            mProviders.Add(workspaceDataProvider);

            return dataProvider;
        }
    }
}
