/*
 * Declares how menu item groups are added and removed, plus priority values 20, 40 and 60 for
 * three named groups.
 */
namespace Connecter.UI
{
	public interface IItemsDropDownMenuService
	{
		void AddMenuItemGroup(IMenuItemGroup group);
		void RemoveMenuItemGroup(IMenuItemGroup group);
	}

	public static class ItemsDropDownMenuItemGroupsOrdering
	{
		public const double RepositoryItemsFiltersStatesSettings = 20;
		public const double AdditionalItemsFiltersSettings = 40;
		public const double StackingSettings = 60;
	}
}
