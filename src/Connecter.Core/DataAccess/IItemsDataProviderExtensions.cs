/*
 * Finds the stored entity for an item: catalogued items are looked up by ID, others by file path.
 * GetOrCreateEntityForItem falls back to building a new entity from the item's path, description
 * and rating, and adds it to the provider.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
	public static class IItemsDataProviderExtensions
    {
		public static ItemEntity GetOrCreateEntityForItem (this IItemsDataProvider provider, IBaseItem item, ItemLoadOptions itemLoadOptions)
		{
			var entity = provider.TryGetEntityForItem (item, itemLoadOptions);
			if ( entity == null ) {
				entity = new ItemEntity (item.FilePath, item.Description, item.ItemRating);
				provider.Add (entity);
			}

			return entity;
		}

		public static ItemEntity TryGetEntityForItem (this IReadOnlyItemsDataProvider provider, IBaseItem item, ItemLoadOptions itemLoadOptions)
		{
			if ( item.IsCatalogued )
				return provider.FindByID (item.ID, itemLoadOptions);
			else
				return provider.FindByPath (item.FilePath, itemLoadOptions);
		}
	}
}
