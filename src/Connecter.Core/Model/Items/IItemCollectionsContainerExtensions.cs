/*
 * Finds item collections by collection ID or by a contained item's ID. The Task.Run wrappers run
 * the same synchronous search on the thread pool. The synchronous methods materialize their
 * results with ToArray, so the returned arrays don't follow later changes to the container.
 */
namespace Connecter.Model.Items
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Connecter.Model.BusinessObjects;

    public static class IItemCollectionsContainerExtensions
    {
        #region Public Methods

        public static bool HasCollectionsForItem(
            this IItemCollectionsContainer container,
            IBaseItem item)
        {
            return container.Any(c => c.ItemIDs.Contains(item.ID));
        }

        public static IEnumerable<IItemsCollection> GetByCollectionIDs(
            this IItemCollectionsContainer container,
            IEnumerable<long> collectionIDs)
        {
            // collectionIDs is searched once per collection: with n collections and m IDs that
            // means up to n×m comparisons, and a lazy sequence is enumerated again for each
            // collection.
            return container.Where(c => collectionIDs.Contains(c.ID)).ToArray();
        }

        public static Task<IEnumerable<IItemsCollection>> GetByCollectionIDsAsync(
            this IItemCollectionsContainer container,
            IEnumerable<long> collectionIDs)
        {
            return Task.Run(() => container.GetByCollectionIDs(collectionIDs));
        }

        public static IEnumerable<IItemsCollection> FindCollectionsForItem(
            this IItemCollectionsContainer container,
            IBaseItem item)
        {
            return container.Where(c => c.ItemIDs.Contains(item.ID)).ToArray();
        }

        public static Task<IEnumerable<IItemsCollection>> FindCollectionsForItemAsync(
            this IItemCollectionsContainer container,
            IBaseItem item)
        {
            // Delegates with CancellationToken.None, so this overload cannot be cancelled.
            return FindCollectionsForItemAsync(container, item, CancellationToken.None);
        }

        public static Task<IEnumerable<IItemsCollection>> FindCollectionsForItemAsync(
            this IItemCollectionsContainer container,
            IBaseItem item,
            CancellationToken cancellation)
        {
            // The token only keeps the task from starting. Once the search is running it finishes,
            // because FindCollectionsForItem never looks at the token.
            return Task.Run(() => container.FindCollectionsForItem(item), cancellation);
        }

        #endregion Public Methods
    }
}
