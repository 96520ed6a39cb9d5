/*
 * Declares a disposable unit of work that hands out writable data providers, queues workspace
 * events and commits through SaveChanges. It exposes a ChangesSaved event, and AsQueryContext
 * returns a read-only view of it.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface IWorkspaceCommandContext : IDisposable
    {
        event EventHandler ChangesSaved;

        [Obsolete("GetDataProviderFor is deprecated, use GetDataProvider with instead")]
        ICommonDataProvider<TEntity> GetDataProviderFor<TEntity>() where TEntity : class;

        TDataProvider GetDataProvider<TDataProvider>() where TDataProvider : class, IDataProvider;

        void AddEvent(IWorkspaceEvent evnt);

        void SaveChanges();

        IWorkspaceQueryContext AsQueryContext();
    }
}
