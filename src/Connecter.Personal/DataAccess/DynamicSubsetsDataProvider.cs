/*
 * Registers a shared dynamic-subsets provider on top of the main-database base class, whose reads
 * include unsaved additions and hide pending deletions.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(IReadOnlyDynamicSubsetsDataProvider))]
	[Export(typeof(IDynamicSubsetsDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class DynamicSubsetsDataProvider
		: MainDatabaseDataProviderBase<DynamicSubsetEntity>, IDynamicSubsetsDataProvider
	{
		#region IReadOnlyDynamicSubsetsDataProvider implementation

		/// <summary>
		/// Matching by ID through FirstOrDefault finds an entity that was added but not yet saved,
		/// and skips one that is pending deletion.
		/// </summary>
		public DynamicSubsetEntity GetByID(long id)
		{
			return FirstOrDefault(e => e.ID == id);
		}

		#endregion
	}
}
