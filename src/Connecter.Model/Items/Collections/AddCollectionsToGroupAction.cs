/*
 * Moves a set of collections into a group in two places: the saved workspace entities and the
 * in-memory business objects. ExecuteAsync opens a concurrent transaction that commits at the end.
 * Inside it, a workspace command that saves changes first sets GroupID on each collection entity.
 * Only after that command completes is each collection added to the Group object through the
 * transaction. If the group entity is not found, the workspace step does nothing, but the
 * in-memory step still runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Collections
{
    internal class AddCollectionsToGroupAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly AddCollectionsToGroupActionParams mParams;

        private ItemsCollectionGroup Group
        {
            get { return mParams.Group; }
        }
        private IEnumerable<ItemsCollection> Collections
        {
            get { return mParams.Collections; }
        }

        public AddCollectionsToGroupAction(ITransactionManager transactionManager, 
                                           IWorkspaceServiceProvider workspaceServiceProvider,
                                           AddCollectionsToGroupActionParams prms)
		{
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
		}

        public Task ExecuteAsync()
        {
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                                                                         async tx =>
                                                                         {
                                                                             // Awaited before the in-memory change. If the
                                                                             // workspace command throws, AddCollectionsToGroup is
                                                                             // never reached, so the Group object is left
                                                                             // unchanged.
                                                                             await AddCollectionToGroupInWorkspaceAsync().ConfigureAwait(false);
                                                                             AddCollectionsToGroup(tx);
                                                                         });
        }

        private Task AddCollectionToGroupInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                                                                        ctx =>
                                                                        {
                                                                            // The group is looked up again in this context by
                                                                            // ID. Its entity ID, not the business object, is
                                                                            // what gets written into each collection's GroupID.
                                                                            var group = ctx.ItemsCollectionGroupsDataProvider().GetByID(Group.ID);
                                                                            if (group == null)
                                                                                return;

                                                                            // Collections is enumerated here and again in
                                                                            // AddCollectionsToGroup, so the sequence must yield
                                                                            // the same items both times for the two stores to
                                                                            // match.
                                                                            var collectionEntities = ctx.ItemsCollectionsDataProvider().GetByIDs(Collections.Select(c => c.ID).ToArray());
                                                                            foreach (var e in collectionEntities)
                                                                                e.GroupID = group.ID;
                                                                        });
        }

        private void AddCollectionsToGroup(ITransaction tx)
        {
            // Each collection is added one at a time under the same transaction. For example, with
            // three collections Group.AddCollection is called three times with the same tx.
            foreach (var c in Collections)
                Group.AddCollection(tx, c);
        }
    }
}
