/*
 * Detaches collections from their groups in two places: in the workspace store, each stored
 * collection's group ID is cleared, and in the group objects, the collections are removed under a
 * transaction. ExecuteAsync hands the transaction-taking method to a concurrent transaction with
 * the Commit option. That method awaits the workspace command before it touches any group. The
 * parameters hold one or more group-to-collections pairs, so one call can empty several groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal sealed class RemoveCollectionsFromGroupAction
    {
        public RemoveCollectionsFromGroupAction(ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RemoveAllCollectionsFromGroupActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Remove collections from group in workspace
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                RemoveCollectionsFromGroupInWorkspaceAsync).ConfigureAwait(false);
        }

        /// <summary>
        /// Workspace half: the collection IDs from every pair are flattened into one array, so
        /// pairs with 2 and 1 collections give 3 IDs. Each matching stored collection then gets a
        /// null group ID, inside a command started with SaveChanges.
        /// </summary>
        private Task RemoveCollectionsFromGroupInWorkspaceAsync() =>
            mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                (ctx) =>
                {
                    // Extract the collection IDs
                    var collectionIDs = mParams.GroupCollectionsPairs.SelectMany(c => c.Collections).Select(c => c.ID).ToArray();
                    // With no IDs the lookup is skipped. Only collections that GetByIDs actually
                    // returns are changed.
                    if (collectionIDs.Any())
                    {
                        // Get all
                        var storedCollections = ctx.ItemsCollectionsDataProvider().GetByIDs(collectionIDs);
                        foreach (var collection in storedCollections)
                        {
                            collection.GroupID = null;
                        }
                    }
                });

        /// <summary>
        /// Runs inside the transaction. The workspace update is awaited first, then each pair's
        /// group removes its own collections, so an exception from the workspace command stops the
        /// method before any group is changed.
        /// </summary>
        private async Task RemoveCollectionsFromGroupInWorkspaceAsync(ITransaction tx)
        {
            await RemoveCollectionsFromGroupInWorkspaceAsync().ConfigureAwait(false);
            foreach (var pair in mParams.GroupCollectionsPairs)
            {
                pair.Group.RemoveCollections(tx, pair.Collections);
            }
        }

        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveAllCollectionsFromGroupActionParams mParams;
    }

    internal sealed class RemoveAllCollectionsFromGroupActionParams
    {
        public IEnumerable<GroupCollectionsPair> GroupCollectionsPairs { get; private set; }

        /// <summary>
        /// Single-group form, wrapped as a one-element pair list for the general constructor.
        /// </summary>
        public RemoveAllCollectionsFromGroupActionParams(
            ItemsCollectionGroup group,
            IEnumerable<ItemsCollection> collections) : this(new List<GroupCollectionsPair>
            {
                new GroupCollectionsPair(group, collections),
            })
        {
        }

        public RemoveAllCollectionsFromGroupActionParams(
            IEnumerable<GroupCollectionsPair> groupCollectionsPairs)
        {
            GroupCollectionsPairs = groupCollectionsPairs;
        }
    }

    internal sealed class GroupCollectionsPair
    {
        public ItemsCollectionGroup Group { get; private set; }
        public IEnumerable<ItemsCollection> Collections { get; private set; }

        public GroupCollectionsPair(ItemsCollectionGroup group, IEnumerable<ItemsCollection> collections)
        {
            Group = group;
            Collections = collections;
        }
    }
}
