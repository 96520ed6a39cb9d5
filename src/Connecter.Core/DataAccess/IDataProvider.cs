namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    /// <summary>
    /// Base interface for all Connecter.DataAccess.<see cref="TEntity"/>. Types that need to work as data-providers should not derive from this type.
    /// Instead, they should derive from the <see cref="IReadOnlyDataProvider"/>, <see cref="ICommonDataProvider{TEntity}"/>
    /// or any other interface/contract that inherits from <see cref="IDataProvider{TEntity}"/>.
    /// </summary>
    /// <typeparam name="TEntity">Must be a reference type.</typeparam>
    public interface IDataProvider<TEntity> : IDataProvider where TEntity : class
    {
        /// <summary>
        /// Gets all instances of <see cref="TEntity"/> from the data-access by using a filter expression.
        /// </summary>
        /// <param name="where">A filter expression; when specified, only objects respecting this expression are returned.</param>
        /// <returns>An enumeration of all items that match the filter expression.</returns>
        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> where);

        /// <summary>
        /// Gets the first or default TEntity.
        /// </summary>
        /// <param name="where">A filter expression; when specified, only objects respecting this expression are considered.</param>
        /// <returns>The first instance of TEntity that match the filter expression or default.</returns>
        TEntity FirstOrDefault(Expression<Func<TEntity, bool>> where);

        /// <summary>
        /// Gets the number of <see cref="TEntity"/> that match a filter expression.
        /// </summary>
        /// <param name="where">A filter expression; when specified, only objects respecting this expression are returned.</param>
        /// <returns>The number of items that match the filter expression.</returns>
        int Count(Expression<Func<TEntity, bool>> where);

        /// <summary>
        /// Checks if at least one <see cref="TEntity"/> exists that match a filter expression.
        /// </summary>
        /// <param name="where">A filter expression; when specified, only objects respecting this expression are returned.</param>
        /// <returns><code>true</code> if at least one <see cref="TEntity"/> exists that match the filter expression; <code>false</code> otherwise.</returns>
        bool Exists(Expression<Func<TEntity, bool>> where);
    }
}
