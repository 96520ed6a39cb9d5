/*
 * Holds the inputs for AddItemToCategoriesAction: the item, the categories to add, and whether to
 * untag it from all tags first. Its values are fixed at construction. Categories must not be null,
 * because the action calls Any on it.
 */
using System.Collections.Generic;

using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.MaxIntegration
{
	class AddItemToCategoriesActionParams
	{
		public IBaseItem Item { get; private set; }

		public IEnumerable<Category> Categories { get; private set; }

		public bool RemoveFromCategories { get; private set; }

		public AddItemToCategoriesActionParams(IBaseItem item, IEnumerable<Category> categories, bool removeFromCategories)
		{
			Item = item;
			Categories = categories;
			RemoveFromCategories = removeFromCategories;
		}
	}
}
