namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    /// <summary>
    /// Marker for the data providers that only read; only these can be requested from an
    /// <see cref="IWorkspaceQueryContext"/>.
    /// </summary>
    public interface IReadOnlyDataProvider : IDataProvider
    {
    }

    /// <summary>
    /// The query members of a data provider of <typeparamref name="TEntity"/>.
    /// </summary>
    public interface IReadOnlyDataProvider<TEntity> : IReadOnlyDataProvider where TEntity : class
    {
        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where);

        TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where);

        int Count(Expression<Func<TEntity, bool>> where);

        bool Exists(Expression<Func<TEntity, bool>> where);
    }
}
