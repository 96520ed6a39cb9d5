/*
 * Adds convenience overloads to an items manager. They cover batch lookups by GUID or file path,
 * string-path and thread-pool lookups, hiding a single item, and repository enumeration without a
 * cancellation token. The batch lookups await one item at a time in input order and check
 * cancellation before each lookup. They drop any item the manager returns as null. The blocking
 * GetItemFor is wrapped in Task.Run to give it an awaitable form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IItemsManagerExtensions
    {
        public static Task<IEnumerable<IBaseItem>> GetByGuidsAsync(this IItemsManager itemsManager, IEnumerable<Guid> guids)
        {
            return itemsManager.GetByGuidsAsync(guids, CancellationToken.None);
        }

        public static async Task<IEnumerable<IBaseItem>> GetByGuidsAsync(this IItemsManager itemsManager, IEnumerable<Guid> guids, CancellationToken cancellation)
        {
            var items = new List<IBaseItem>();
            foreach (var i in guids) {
                // Checked before each lookup, so cancellation takes effect between items rather
                // than during one. Items already collected are lost with the thrown exception.
                cancellation.ThrowIfCancellationRequested();

                var item = await itemsManager.GetItemByGuidAsync(i).ConfigureAwait(false);
                // GUIDs that resolve to null are skipped, so the result can be shorter than the
                // input. For example, three GUIDs with one unknown give two items.
                if (item != null) {
                    items.Add(item);
                }
            }

            return items;
        }

        // --

        public static Task<IEnumerable<IBaseItem>> GetByFilePathsAsync(this IItemsManager itemsManager, IEnumerable<FilePath> filePaths)
        {
            return itemsManager.GetByFilePathsAsync(filePaths, CancellationToken.None);
        }

        public static async Task<IEnumerable<IBaseItem>> GetByFilePathsAsync(this IItemsManager itemsManager, IEnumerable<FilePath> filePaths, CancellationToken cancellation)
        {
            var items = new List<IBaseItem>();
            foreach (var i in filePaths) {
                cancellation.ThrowIfCancellationRequested();

                var item = await itemsManager.GetItemForAsync(i).ConfigureAwait(false);
                // Paths with no matching item are left out, just as in the GUID lookup.
                if (item != null) {
                    items.Add(item);
                }
            }

            return items;
        }
        
        public static IBaseItem GetItemFor(this IItemsManager manager, string fileFullPath)
        {
            return manager.GetItemFor(fileFullPath.ToFilePath());
        }

        public static Task<IBaseItem> GetItemForAsync(this IItemsManager manager, FilePath filePath)
        {
            // Runs the synchronous lookup on the thread pool. It takes no cancellation token, so
            // the lookup cannot be stopped once queued.
            return Task.Run(() =>
            {
                return manager.GetItemFor(filePath);
            });
        }

        public static Task<IBaseItem> GetItemForAsync(this IItemsManager manager, string fileFullPath)
        {
            return Task.Run(() =>
            {
                return manager.GetItemFor(fileFullPath.ToFilePath());
            });
        }

        // --

        public static async Task<ItemCommandResult> HideItemAsync(this IItemsManager manager, IBaseItem item)
        {
            var res = await manager.HideItemsAsync(new[] { item }).ConfigureAwait(false);
            // Hiding one item goes through the batch call. FirstOrDefault yields null if the batch
            // returns no result.
            return res.FirstOrDefault();
        }

        // --

        public static Task EnumerateItemsFromRepositoryAsync(this IItemsManager manager, DirectoryPath repositoryPath, RepositoryEnumerationOptions options, Action<IEnumerable<IBaseItem>> handler)
        {
            return manager.EnumerateItemsFromRepositoryAsync(repositoryPath, options, CancellationToken.None, handler);
        }
    }
}
