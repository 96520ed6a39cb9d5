using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IItemsFactoryExtensions
    {
        /// <summary>
        /// Runs the synchronous GetItemFor on a thread-pool thread so callers such as the UI thread
        /// are not blocked while the item is resolved.
        /// </summary>
        public static Task<BaseItem> GetItemForAsync(this IItemsFactory itemsFactory, FilePath filePath)
        {
            // The factory is captured by the lambda, so it must tolerate being called from a
            // background thread.
            return System.Threading.Tasks.Task.Run(() =>
            {
                return itemsFactory.GetItemFor(filePath);
            });
        }
        /// <summary>
        /// Creates items from the given entities. This is the same calling <seealso cref="CreateItemsFromEntities"/> with the <paramref name="itemTagLinks"/> parameter set to an empty <seealso cref="System.Collections.Generic.IEnumerable{ItemTagLink}"/> collection.
        /// <param name="transaction">The connecter transaction to work with.</param>
        /// <param name="entities">The entities to convert to items</param>
        /// <param name="loadAvailablePreviews">Specifies whether available previews for items should be loaded. If set to true, all items will be constructed with their available native previews</param>
        /// <param name="performFSChecks">Specifies whether the items should perform FileSystem checks. If set to true, such things like the item's size, the item's file existence will performed.</param>
        /// </summary>
        public static IEnumerable<BaseItem> CreateItemsFromEntities(this IItemsFactory itemsFactory, ITransaction transaction, IEnumerable<ItemEntity> entities, bool loadAvailablePreviews, bool performFSChecks)
        {
            // Passing an empty tag-link sequence means the created items carry no tag links from
            // this call.
            return itemsFactory.CreateItemsFromEntities(transaction, entities, Enumerable.Empty<ItemTagLink>(), loadAvailablePreviews, performFSChecks);
        }
    }
}
