/*
 * Data provider for dynamic subsets scoped to the current workspace user. Initialization captures
 * the user from TeamworkAccessData. After that, every query filters on that user's ID and every
 * added subset is stamped with it, so subsets are read and created only under the active user.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	[Export(typeof(IDynamicSubsetsDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IReadOnlyDynamicSubsetsDataProvider))]
	internal class DynamicSubsetsDataProvider : CommonDataProviderBase<DynamicSubsetEntity>, IDynamicSubsetsDataProvider
	{
		private IHostedTeamworkWorkspaceUser mActiveUser;

		protected override IQueryable<DynamicSubsetEntity> QueryableSet
		{
			get
			{
				// This needs OnInitialized to have run first, since mActiveUser is assigned only
				// there.
				return base.QueryableSet.Where( a => a.UserID == mActiveUser.ID );
			}
		}

		public override double SavingChangesOrderingPriority
		{
			get { return DataProviderSavingChangedOrderingPriorities.DynamicSubsets; }
		}

		public DynamicSubsetsDataProvider()
			: base( TargetResources.ItemsTagsRepositories )
		{ }

		public DynamicSubsetEntity GetByID( long id )
		{
			return FirstOrDefault( e => e.ID == id );
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			mActiveUser = (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
		}

		protected override void OnAddingEntity( DynamicSubsetEntity entity )
		{
			base.OnAddingEntity( entity );

			// This overwrites any UserID the caller set before adding.
			entity.UserID = mActiveUser.ID;
		}
	}
}
