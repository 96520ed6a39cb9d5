/*
 * Write contract for item entities; besides add and delete, it removes the items and previews
 * under a repository, optionally including subrepositories.
 */
namespace Connecter.DataAccess
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="ItemEntity"/>.
    /// </summary>
    public interface IItemsDataProvider : IReadOnlyItemsDataProvider
    {
        void Add(ItemEntity entity);

        void Delete(ItemEntity entity);

        void DeleteItemsAndPreviewsFromRepository(DirectoryPath repositoryPath, bool includeSubrepositories);
    }
}
