/*
 * Exposes the active hosted-workspace user's item collection groups through MEF under both the
 * writable and read-only interfaces, creating a new instance per import. Queries are filtered to
 * that user's rows, and new entities are stamped with the user's ID, so each user sees only their
 * own groups.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [Export(typeof(IItemsCollectionGroupsDataProvider))]
    [Export(typeof(IReadOnlyItemsCollectionGroupsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemsCollectionGroupsDataProvider : CommonDataProviderBase<ItemCollectionGroupEntity>, IItemsCollectionGroupsDataProvider
    {
        /// <summary>
        /// Assigned in OnInitialized. QueryableSet and OnAddingEntity both read it, so they rely on
        /// initialization having run first.
        /// </summary>
        private Teamwork.IHostedTeamworkWorkspaceUser mActiveUser;

        protected override System.Linq.IQueryable<ItemCollectionGroupEntity> QueryableSet
        {
            get
            {
                return base.QueryableSet.Where(a => a.UserID == mActiveUser.ID);
            }
        }

        public override double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.DynamicSubsets; }
        }

        public ItemsCollectionGroupsDataProvider() : base(TargetResources.ItemsTagsRepositories)
        {

        }

        public ItemCollectionGroupEntity GetByID(long id)
        {
            return this.FirstOrDefault(e => e.ID == id);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            mActiveUser = (Teamwork.IHostedTeamworkWorkspaceUser)this.TeamworkAccessData.User;
        }

        protected override void OnAddingEntity(ItemCollectionGroupEntity entity)
        {
            base.OnAddingEntity(entity);
            entity.UserID = this.mActiveUser.ID;
        }
    }
}
