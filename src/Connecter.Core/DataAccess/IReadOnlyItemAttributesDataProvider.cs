namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Read-only queries on item attributes, by path, by item or by repository.
    /// </summary>
    public interface IReadOnlyItemAttributesDataProvider : IReadOnlyDataProvider
    {
        /// <summary>
        /// Checks if at least one <see cref="ItemAttribute"></see> exists that match a filter expression.
        /// </summary>
        /// <param name="where">A filter expression; when specified, only objects respecting this expression are returned.</param>
        /// <returns><code>true</code> if at least one <see cref="ItemAttribute"/> exists that match the filter expression; <code>false</code> otherwise.</returns>
        bool Exists(Expression<Func<ItemAttribute, bool>> where);

        /// <summary>
        /// Gets all <see cref="ItemAttribute"/> from the data-provider.
        /// </summary>
        /// <returns>An enumeration of attributes.</returns>
        IEnumerable<ItemAttribute> GetAll();

        /// <summary>
        /// Gets all attributes from the data-provider that match the criteria 
        /// defined by the specified predicate.
        /// </summary>
        /// <param name="where">A predicate expression</param>
        /// <returns>An enumeration of items.</returns>
        IEnumerable<ItemAttribute> Find(Expression<Func<ItemAttribute, bool>> where);

        /// <summary>
        /// Gets all <see cref="ItemAttribute"/> for all the specified items path.
        /// </summary>
        /// <param name="items">Enumeration of items.</param>
        /// <returns>An enumeration of attributes.</returns>
        IEnumerable<ItemAttribute> FindAttributes(IEnumerable<IBaseItem> items);

        /// <summary>
        /// Gets all <see cref="ItemAttribute"/> from the data-provider, for the specified file path.
        /// </summary>
        /// <param name="itemPath">File path.</param>
        /// <returns>An enumeration of attributes.</returns>
        IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath, int attribute);

        /// <summary>
        /// Gets all attributes from the data-provider, for the specified file path.
        /// </summary>
        /// <param name="itemPath">File path.</param>
        /// <returns>An enumeration of attributes.</returns>
        IEnumerable<ItemAttribute> FindAttributes(FilePath itemPath);

        /// <summary>
        /// With includeSubfolders, nested folders are searched too; a null filter means items are
        /// not filtered.
        /// </summary>
        IEnumerable<ItemAttribute> FindAttributesFromRepository(DirectoryPath repositoryPath, bool includeSubfolders,
            sybelio.IO.FilesFilter itemsIncludeFilter = null);
    }
}
