/*
 * Declares a disposable read-only context whose GetDataProvider returns providers constrained to
 * IReadOnlyDataProvider. Its entity-typed accessor is obsolete.
 */
using System;

namespace Connecter.DataAccess
{
    public interface IWorkspaceQueryContext : IDisposable
    {
        [Obsolete("GetDataProviderFor is deprecated, use GetDataProvider with instead")]
        IReadOnlyDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class;

        TReadOnlyDataProvider GetDataProvider<TReadOnlyDataProvider>() where TReadOnlyDataProvider : class, IReadOnlyDataProvider;
    }
}
