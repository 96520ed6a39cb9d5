/*
 * First pipeline stage: it keeps only the container items that pass the filter from every
 * view-filter plugin. It subscribes to each plugin's ItemsAvailableForFiltering event at
 * construction, and each raise of that event reruns filtering. Initialize must be called to feed
 * in the items already in the container. OnDispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.Model;

namespace Connecter.ViewModels
{
  internal class ItemsViewPipelineViewFiltersStage : ItemsViewPipelineFiltersStageBase
  {
    private readonly ItemsSupplyType mItemsSupplyType;
    private readonly IEnumerable<IItemsViewFilterPlugin> mFilterPlugins;

    public ItemsViewPipelineViewFiltersStage(IEnumerable<IItemsViewFilterPlugin> filterPlugins, IItemsContainer itemsContainer, ItemsSupplyType itemsSupplyType)
      : base(itemsContainer)
    {
      mFilterPlugins = filterPlugins;
      mItemsSupplyType = itemsSupplyType;

      foreach (IItemsViewFilterPlugin plugin in mFilterPlugins)
      {
        plugin.ItemsAvailableForFiltering += OnViewFilterItemsAvailableForFilteringEventHandler;
      }
    }

    public override void Initialize()
    {
      base.Initialize();

      // An empty container adds nothing here; items arrive later through the base stage.
      if (this.mItemsContainer.Any())
      {
        AddItems(this.mItemsContainer);
      }
    }

    protected override System.Collections.Immutable.ImmutableArray<ItemSupplyResult> FilterItems(IEnumerable<ItemSupplyResult> items)
    {
      // One filter per plugin is built for each call, not for each item, using the supply type
      // given at construction.
      IItemsFilter[] filters =
        mFilterPlugins
        .Select(p => p.CreateFilter(mItemsSupplyType))
        .ToArray();

      // With no plugins the filter list is empty, and All returns true, so every item passes.
      return
        items
          .Where(
            (r) => filters.All(
              (f) => f.PassesFilter(r.Result)))
          .ToImmutableArray();
    }

    private void OnViewFilterItemsAvailableForFilteringEventHandler(object sender, EventArgs e)
    {
      // Calls the base class overload with no arguments to filter again after a plugin reports new
      // items.
      FilterItems();
    }

    protected override void OnDispose()
    {
      base.OnDispose();

      foreach (IItemsViewFilterPlugin plugin in mFilterPlugins)
      {
        plugin.ItemsAvailableForFiltering -= OnViewFilterItemsAvailableForFilteringEventHandler;
      }
    }
  }
}
