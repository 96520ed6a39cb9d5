namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines general (read & write) operations on data for the <see cref="TEntity"/>.
    /// </summary>
    /// <typeparam name="TEntity">Must be a reference type.</typeparam>
    public interface ICommonDataProvider<TEntity> : IDataProvider<TEntity> where TEntity : class
    {
        /// <summary>
        /// Attaches the specified <see cref="TEntity"/> to the underlying data context.
        /// </summary>
        /// <param name="entity">The entity to attach.</param>
        void Attach(TEntity entity);

        /// <summary>
        /// Attaches the specified <see cref="TEntity"/>s to the underlying data context.
        /// </summary>
        /// <param name="entities">The entities to attach.</param>
        void Attach(IEnumerable<TEntity> entities);

        /// <summary>
        /// Adds the specified <see cref="TEntity"/> in the underlying data, saving and validating changes in the process.
        /// </summary>
        /// <param name="entity">The entity to add.</param>
        /// <exception cref="System.ArgumentNullException">entity is null.</exception>
        /// <exception cref="System.ArgumentException">The entity already exists in the underlying data.</exception>
        void Add(TEntity entity);

        /// <summary>
        /// Deletes the specified <see cref="TEntity"/> in the underlying data, using the ID of the entity to find
        /// the corresponding field in the database.
        /// </summary>
        /// <param name="entity">The entity to delete -- must be a new instance with the ID set.</param>
        /// <exception cref="System.ArgumentNullException">entity is null.</exception>
        void Delete(TEntity entity);

        /// <summary>
        /// Deletes the specified <see cref="TEntity"/>s in the underlying data.
        /// </summary>
        /// <param name="entities">The entities to delete.</param>
        void Delete(IEnumerable<TEntity> entities);
    }
}
