/*
 * Supplies one shared MEF part for both custom-property-instance contracts, in which each of the
 * two lookups yields an empty sequence. All other data calls reach the base class, which holds no
 * data, so reads come back empty and writes are ignored.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(ICustomPropertyInstancesDataProvider))]
	[Export(typeof(IReadOnlyCustomPropertyInstancesDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class CustomPropertyInstancesDataProvider
		: DummyDataProviderBase<CustomPropertyInstanceEntity>, ICustomPropertyInstancesDataProvider
	{
		#region ICustomPropertyInstancesDataProvider implementation

		/// <summary>
		/// Returns an empty sequence for any item ID, unknown IDs included.
		/// </summary>
		public IEnumerable<CustomPropertyInstanceEntity> GetPropertiesForItemByID(long itemID)
		{
			return Enumerable.Empty<CustomPropertyInstanceEntity>();
		}

		/// <summary>
		/// The value is never read, so a null argument also gives an empty result rather than an
		/// exception.
		/// </summary>
		public IEnumerable<CustomPropertyInstanceEntity> GetInstancesWithSharedValue(
			ISharedCustomPropertyValue value)
		{
			return Enumerable.Empty<CustomPropertyInstanceEntity>();
		}

		#endregion
	}
}
