/*
 * Copies into a catalogued item the versions that the workspace query reports but the item does
 * not yet hold, inside one exclusive, committing transaction. RunAsync opens that transaction. Its
 * body checks cataloguing, fetches the queried versions, filters them by version number against
 * the item's own, and adds the remainder. Any exception along the way is logged and swallowed by
 * RunAsync, so callers never see a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class ItemVersionsSynchronizer
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;

        public ItemVersionsSynchronizer(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, IBaseItem item)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            // The cast throws InvalidCastException when the item is not a BaseItem, so
            // construction fails early for other IBaseItem implementations.
            mItem = (BaseItem)item;
        }

        public async Task RunAsync()
        {
            try
            {
                await SyncVersionsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while synchronizing item versions");
            }
        }

        private async Task SyncVersionsAsync()
        {
            await mTransactionManager
                    .ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, tx =>
                    {
                        return SyncVersionsInternalAsync(tx);
                    }).ConfigureAwait(false);
        }

        private Task<IEnumerable<VersionEntity>> GetVersionsAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryCtx =>
            {
                return queryCtx.ItemVersionsProvider().GetVersionsForItem(mItem.ID);
            });
        }

        private async Task SyncVersionsInternalAsync(ITransaction tx)
        {
            // Items that are not catalogued are skipped, and the transaction body makes no changes
            // for them.
            if (!mItem.IsCatalogued)
                return;

            var versions = await GetVersionsAsync().ConfigureAwait(false);
            var currentVersions = mItem.GetVersions();

            // Matching is by VersionNumber alone. With local versions 1 and 2 and queried versions
            // 1, 2 and 3, only 3 is turned into details and added.
            var remoteVersions = versions
                .Where(r =>
                    currentVersions.Any(ir => ir.VersionNumber == r.VersionNumber) != true
               ).Select(r => r.CreateDetails()).ToArray();

            if (remoteVersions.Any())
            {
                mItem.AddVersions(tx, remoteVersions);
            }
        }
    }
}
