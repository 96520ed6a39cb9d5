namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
	/// <summary>
	/// Define predefined filters for hidden and missing items 
	/// </summary>
	internal enum AdditionalItemsFiltersOptions
	{
		/// <summary>
		/// Values act as bit flags: ShowBoth equals ShowMissingItems plus ShowHiddenItems, so keep
		/// 1 and 2 distinct bits.
		/// </summary>
		ShowNone		 = 0, // hide missing and hidden
		ShowMissingItems = 1, // show missing and hide hidden
		ShowHiddenItems  = 2, // hide missing and show hidden
		ShowBoth		 = 3, // show missing and show hidden
	}
}
