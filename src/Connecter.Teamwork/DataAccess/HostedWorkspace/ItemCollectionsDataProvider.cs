/*
 * Reads and adds the active hosted-workspace user's item collections in the items-tags store. The
 * overridden QueryableSet limits every read to the user captured in OnInitialized and eager-loads
 * each collection's ItemsItemcollections. OnAddingEntity stamps new collections with the same
 * user, so initialization must come before any query or add.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [Export(typeof(IReadOnlyItemsCollectionsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IItemsCollectionsDataProvider))]
    internal class ItemCollectionsDataProvider : CommonDataProviderBase<ItemCollectionEntity>, IItemsCollectionsDataProvider
    {

        protected override IQueryable<ItemCollectionEntity> QueryableSet
        {
            // Include loads the related ItemsItemcollections in the same query as each collection.
            get { return base.QueryableSet.Where(a => a.UserID == mActiveUser.ID).Include("ItemsItemcollections"); }
        }

        public override double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.ItemCollections; }
        }

        public ItemCollectionsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }


        #region IItemsCollectionsDataProvider Members

        public ItemCollectionEntity GetByID(long id)
        {
            return FirstOrDefault(e => e.ID == id);
        }

        public IEnumerable<ItemCollectionEntity> GetByIDs(IEnumerable<long> ids)
        {
            // An empty ID list returns an empty sequence without building the ID expression or
            // querying the store; otherwise ids is enumerated again when the expression is built.
            if (ids.Any())
            {
                return Find(ExpressionUtils.GetWhereInIDsExpression<ItemCollectionEntity>(ids));
            }
            return Enumerable.Empty<ItemCollectionEntity>();
        }
        #endregion

        #region CommonDataProviderBase Members
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The cast throws InvalidCastException if the current user is not a hosted workspace
            // user.
            mActiveUser = (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
        }

        protected override void OnAddingEntity(ItemCollectionEntity entity)
        {
            base.OnAddingEntity(entity);
            // Setting the owner after the base hook lets the new collection pass the user filter
            // in QueryableSet.
            entity.UserID = mActiveUser.ID;
        }
        #endregion
        #region Privates

        private IHostedTeamworkWorkspaceUser mActiveUser;
        #endregion


    }
}
