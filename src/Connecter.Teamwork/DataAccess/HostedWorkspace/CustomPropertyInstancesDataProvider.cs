/*
 * Data provider for custom property instances, exported through MEF under read-only and writable
 * interfaces, with a new instance for each import. Lookups go through the base FirstOrDefault and
 * Find, using predicates on ID, string Guid, owning item ID or shared value ID. It reports the
 * same saving priority as definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	[Export(typeof(IReadOnlyCustomPropertyInstancesDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(ICustomPropertyInstancesDataProvider))]
	internal class CustomPropertyInstancesDataProvider : CommonDataProviderBase<CustomPropertyInstanceEntity>,
		ICustomPropertyInstancesDataProvider
	{
		protected override IQueryable<CustomPropertyInstanceEntity> QueryableSet
		{
			get
			{
				// Returns the base set unchanged, so no related data is eagerly loaded here,
				// unlike the definitions provider.
				return base.QueryableSet;
			}
		}

		public override double SavingChangesOrderingPriority
		{
			get { return DataProviderSavingChangedOrderingPriorities.ItemAttributes; }
		}

		public CustomPropertyInstancesDataProvider()
			: base( TargetResources.ItemsTagsRepositories )
		{ }

		public CustomPropertyInstanceEntity GetByID( long ID )
		{
			return FirstOrDefault( e => e.ID == ID );
		}

		public CustomPropertyInstanceEntity GetByGuid( Guid guid )
		{
			var strGuid = guid.ToString();

			return FirstOrDefault( e => e.Guid == strGuid );
		}

		public IEnumerable<CustomPropertyInstanceEntity> GetPropertiesForItemByID( long itemID )
		{
			return Find( e => e.ItemID == itemID );
		}

		public IEnumerable<CustomPropertyInstanceEntity> GetInstancesWithSharedValue( ISharedCustomPropertyValue value )
		{
			// Instances with no shared value are excluded explicitly. value must be non-null,
			// because its ID is read for the comparison.
			return Find( e => e.SharedCustomPropertyValueID.HasValue
				&& e.SharedCustomPropertyValueID == value.ID );
		}
	}
}
