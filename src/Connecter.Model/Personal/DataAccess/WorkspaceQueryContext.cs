/*
 * Gives query delegates read-only access: entity providers are wrapped in
 * ReadOnlyDataProviderProxy, while typed read-only providers are returned as they are. Dispose is
 * empty, so unlike the command context it never calls OperationEnded on the providers it handed
 * out.
 */
using Connecter.DataAccess;
using System;

namespace Connecter.Personal.DataAccess
{
    public class WorkspaceQueryContext : WorkspaceContextBase, IWorkspaceQueryContext, IDisposable
    {
        public WorkspaceQueryContext(IDataProviderFactory contextFactory)
            : base(contextFactory)
        {

        }

        public IReadOnlyDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class
        {
            var innerDataProvider = GetDataProviderCore<ICommonDataProvider<TEntity>>();

            return new ReadOnlyDataProviderProxy<TEntity>(innerDataProvider);
        }

        public TReadOnlyDataProvider GetDataProvider<TReadOnlyDataProvider>() where TReadOnlyDataProvider : class, IReadOnlyDataProvider
        {
            return GetDataProviderCore<TReadOnlyDataProvider>();
        }

        public void Dispose ()
        {
        }
    }
}
