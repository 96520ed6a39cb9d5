namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="ItemAttribute"/>.
    /// </summary>
    public interface IItemAttributesDataProvider : IReadOnlyItemAttributesDataProvider
    {
        /// <summary>
        /// Attach the specified <see cref="ItemAttribute"/> instance to the context, so that the instance's changes can be
        /// saved into the underlying store when <code>IContext.SaveChanges</code> is called.
        /// </summary>
        /// <param name="attribute">The instance to attach to the context</param>
        void Attach(ItemAttribute attribute);

        /// <summary>
        /// Adds the specified <see cref="ItemAttribute"/> to the database.
        /// </summary>
        /// <param name="attribute">The attribute to add -- must be a new instance (ID not set).</param>
        void Add(ItemAttribute attribute);

        /// <summary>
        /// Adds the attribute when it is missing and otherwise updates it; the entity is returned.
        /// The attribute kind is an int code.
        /// </summary>
        ItemAttribute AddOrUpdateAttribute(IBaseItem item, int attribute, string value);

        /// <summary>
        /// Deletes the specified <see cref="ItemAttribute"/> from the database.
        /// </summary>
        /// <param name="attribute">The attribute to delete -- must be a new instance with the ID set.</param>
        void Delete(ItemAttribute attribute);

        /// <summary>
        /// Deletes the specified <see cref="ItemAttribute"/>s from the database.
        /// </summary>
        /// <param name="attributes">An enumeration of attributes to delete.</param>
        void Delete(IEnumerable<ItemAttribute> attributes);

        /// <summary>
        /// Deletes all attributes in the DB for a certain item path. 
        /// </summary>
        /// <param name="itemPath">Path of the item to find ItemAttributes to delete.</param>
        IEnumerable<ItemAttribute> DeleteAttributesForPath(FilePath itemPath);

        /// <summary>
        /// Moves the attributes stored under the old item path to the new path and returns the
        /// attributes that changed.
        /// </summary>
        IEnumerable<ItemAttribute> UpdateAttributePaths(FilePath oldItemPath, FilePath newItemPath);

        /// <summary>
        /// Update all attribute paths in the repository having their old path being in the old repository path.
        /// </summary>
        /// <param name="oldRepositoryPath">Old repository path.</param>
        /// <param name="newRepositoryPath">New repository path.</param>
        /// <returns>An enumeration of the updated attributes.</returns>
        IEnumerable<ItemAttribute> UpdateAttributePathsFromRepository(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath);

        /// <summary>
        /// With includeSubrepositories, attributes in nested repositories are deleted too; the
        /// deleted attributes are returned.
        /// </summary>
        IEnumerable<ItemAttribute> DeleteAttributesFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories);

        /// <summary>
        /// Transfers the <code>ItemAttribute</code>s associated with a specific path to another specified path. 
        /// </summary>
        /// <param name="sourceItemPath">Path of the file whose attributes are transfered.</param>
        /// <param name="targetItemPath">Path of the file on which all attributes are added.</param>
        IEnumerable<ItemAttribute> TransferAttributes(FilePath sourceItemPath, FilePath targetItemPath);

        /// <summary>
        /// For all the items within the specified <code>sourceRepoPath</code>, the associated 
        /// <code>ItemAttribute</code>s are transfered to the items within the <code>targetRepoPath</code>.
        /// </summary>
        /// <param name="sourceRepoPath">Source repository path.</param>
        /// <param name="targetRepoPath">Target repository path.</param>
        /// <returns>All modified attributes.</returns>
        IEnumerable<ItemAttribute> TransferAttributesFromRepository(DirectoryPath sourceRepoPath, DirectoryPath targetRepoPath);
    }
}
