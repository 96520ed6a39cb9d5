/*
 * Filter group whose pass check is a single supplied delegate. The inversion flag and plugin group
 * are only stored here, because PassesGroup does not apply the flag itself.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.ItemsFilters
{
	internal class SimpleItemsFilterGroup : IItemsFilterGroup
	{
		private readonly Func<IBaseItem, bool> mOnPassesFilter;

		public bool IsInverted { get; private set; }
		public IItemsFiltersPluginGroup ItemsFiltersPluginGroup { get; private set; }

		public SimpleItemsFilterGroup(IItemsFiltersPluginGroup itemsFiltersPluginGroup, bool isInverted, Func<IBaseItem, bool> onPassesFilter)
		{
			ItemsFiltersPluginGroup = itemsFiltersPluginGroup;
			IsInverted = isInverted;

			mOnPassesFilter = onPassesFilter;
		}

		public bool PassesGroup(IBaseItem obj)
		{
			return mOnPassesFilter(obj);
		}
	}
}
