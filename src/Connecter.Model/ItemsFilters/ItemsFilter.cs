/*
 * Item filter whose pass and target checks are supplied as delegates. Each delegate receives the
 * item and this filter, so it can read the plugin and the inversion flag stored here.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.ItemsFilters
{
	internal class ItemsFilter : IItemsFilter
	{
		private readonly Func<IBaseItem, ItemsFilter, bool> mPassesFilter;
		private readonly Func<IBaseItem, ItemsFilter, bool> mTargetsItem;

		public IItemsFilterPlugin FilterPlugin { get; private set; }
		public bool IsInverted { get; private set; }

		public ItemsFilter(IItemsFilterPlugin plugin, bool isInverted, Func<IBaseItem, ItemsFilter, bool> passesFilter, Func<IBaseItem, ItemsFilter, bool> targetsItem)
		{
			FilterPlugin = plugin;
			IsInverted = isInverted;

			mPassesFilter = passesFilter;
			mTargetsItem = targetsItem;
		}

		public bool PassesFilter(IBaseItem item)
		{
			return mPassesFilter(item, this);
		}

		public bool TargetsItem(IBaseItem item)
		{
			return mTargetsItem(item, this);
		}
	}
}
