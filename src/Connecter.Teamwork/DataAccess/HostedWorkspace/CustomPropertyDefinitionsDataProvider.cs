/*
 * Data provider for custom property definitions, exported through MEF under both its read-only and
 * writable interfaces, with a new instance for each import. Queries eagerly load each definition's
 * Values. Single values are removed through a separate, lazily fetched set taken from the same
 * database context. On saving, it queues an added workspace event for each added definition and a
 * removed event for each deleted one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
	[Export(typeof(IReadOnlyCustomPropertyDefinitionsDataProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(ICustomPropertyDefinitionsDataProvider))]
	internal class CustomPropertyDefinitionsDataProvider : CommonDataProviderBase<CustomPropertyDefinitionEntity>,
		ICustomPropertyDefinitionsDataProvider
	{
		private IDbSet<CustomPropertyDefinitionValueEntity> mValuesEntitySet;

		protected override IQueryable<CustomPropertyDefinitionEntity> QueryableSet
		{
			get
			{
				return base.QueryableSet.Include( e => e.Values );
			}
		}

		protected IDbSet<CustomPropertyDefinitionValueEntity> ValuesEntitySet
		{
			get
			{
				if (mValuesEntitySet == null)
				{
					// The set is fetched on first use and cached, so DatabaseContext must be ready
					// by the time DeleteValue is first called.
					mValuesEntitySet = DatabaseContext.Set<CustomPropertyDefinitionValueEntity>();
				}

				return mValuesEntitySet;
			}
		}

		public override double SavingChangesOrderingPriority
		{
			get { return DataProviderSavingChangedOrderingPriorities.ItemAttributes; }
		}

		public CustomPropertyDefinitionsDataProvider()
			: base( TargetResources.ItemsTagsRepositories )
		{ }

		public CustomPropertyDefinitionEntity GetByID( long ID )
		{
			return FirstOrDefault( e => e.ID == ID );
		}

		public CustomPropertyDefinitionEntity GetByGuid( Guid guid )
		{
			// Guid is stored as a string, so the lookup compares against the default hyphenated
			// form that ToString produces.
			var strGuid = guid.ToString();

			return FirstOrDefault( e => e.Guid == strGuid );
		}

		public void DeleteValue( CustomPropertyDefinitionValueEntity valueEntity )
		{
			ValuesEntitySet.Remove( valueEntity );
		}

		protected override void OnSavingChanges()
		{
			base.OnSavingChanges();

			AddWorkspaceEvents( AddedEntities.Select( e => CustomPropertyDefinitionAddedWorkspaceEvent.ForDefinition( e ) ) );
			AddWorkspaceEvents( DeletedEntities.Select( e => CustomPropertyDefinitionRemovedWorkspaceEvent.ForDefinition( e ) ) );
		}
	}
}
