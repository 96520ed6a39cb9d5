/*
 * Shared item-collection-groups provider for both contracts that stores nothing and finds no
 * groups.
 */
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IReadOnlyItemsCollectionGroupsDataProvider))]
	[Export(typeof(IItemsCollectionGroupsDataProvider))]
	class ItemsCollectionGroupsDataProvider : DummyDataProviderBase<ItemCollectionGroupEntity>,
		IItemsCollectionGroupsDataProvider
	{
		#region IReadOnlyItemsCollectionGroupsDataProvider implementation

		/// <summary>
		/// Declares GetByID and GetAll with the same signatures as the base methods, hiding them.
		/// They still return nothing: null for any ID and an empty sequence.
		/// </summary>
		public ItemCollectionGroupEntity GetByID(long id)
		{
			return null;
		}

		public IEnumerable<ItemCollectionGroupEntity> GetAll()
		{
			return Enumerable.Empty<ItemCollectionGroupEntity>();
		}

		#endregion
	}
}
