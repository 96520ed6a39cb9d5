/*
 * Constant names for the settings properties behind the show-missing and show-hidden item filters.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
	internal static class AddtionalItemsFiltersSettingsProperties
	{
		public const string ShowMissingItems = "ShowMissingItems";
		public const string ShowHiddenItems  = "ShowHiddenItems";
	}
}
