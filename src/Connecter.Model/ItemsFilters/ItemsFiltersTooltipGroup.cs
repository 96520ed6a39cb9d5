/*
 * Holds the two type-filter tooltips and decides when to offer one. Start subscribes to repository
 * changes, container changes and the end-of-supply message, and Stop undoes all three. When supply
 * ends with a selected repository and a current container, the tooltips are checked in order and
 * at most one is shown. If the container holds fewer than two items, the check waits for its
 * collection to grow. Changing the repository resets every tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Connecter.Model.ItemsFilters.ByTypeFilters;
using Connecter.Messaging;
using Connecter.Tooltips;
using sybelio;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Model.ItemsFilters;

[Export(typeof(ITooltipGroup))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class ItemsFiltersTooltipGroup : ITooltipGroup
{
    #region fields

    private readonly IMessageMediator mMessageMediator;
    private readonly ICurrentStateService mStateService;
    /// <summary>
    /// Order matters: ShowTooltips asks the type tooltip first and stops at the first one that
    /// wants to show, so the version/renderer tooltip is only reached when the type tooltip
    /// declines or was already viewed.
    /// </summary>
    private readonly IByTypeFilterTooltip[] mTooltips;

    #endregion

    #region public properties

    public IEnumerable<ITooltip> Tooltips { get => mTooltips; }

    #endregion

    [ImportingConstructor]
    public ItemsFiltersTooltipGroup(IItemTypeSystem itemTypeSystem, ICurrentStateService stateService, IMessageMediator messageMediator)
    {
        mStateService = stateService;
        mMessageMediator = messageMediator;
        mTooltips = new IByTypeFilterTooltip[]
            {
                new FilterItemsByTypeTooltip(itemTypeSystem, messageMediator),
                new FilterItemsByMaxVersionAndRendererTooltip(messageMediator)
            };
    }

    #region public methods

    public void Start()
    {
        mStateService.SelectedRepositoryChanged += OnSelectedRepositoryChangedEventHandler;
        mStateService.CurrentItemsContainerChanged += OnCurrentItemsContainerChangedEventHandler;

        mMessageMediator.RegisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
    }

    public void Stop()
    {
        mStateService.SelectedRepositoryChanged -= OnSelectedRepositoryChangedEventHandler;
        mStateService.CurrentItemsContainerChanged -= OnCurrentItemsContainerChangedEventHandler;

        mMessageMediator.UnregisterHandler("ItemsSupplyEndedMessage", OnSupplyEndedMessageHandler);
    }

    #endregion

    /// <summary>
    /// Async void, so the try block is the only place its errors are handled; any exception from
    /// processing or showing is logged and swallowed.
    /// </summary>
    private async void ShowTooltips(IItemsContainer container)
    {
        try
        {
            foreach (var tooltip in mTooltips.Where(t => !t.IsAlreadyViewed))
            {
                // inspect the content of the container NOT in the UI thread
                var result = await tooltip.ProcessAsync(container, CancellationToken.None);

                if (result.ShowTooltip)
                {
                    // we found results to show a tooltip, so show it
                    result.Tooltip.Show(result.FilterID);
                    break;
                }
            }
        }
        catch (Exception x)
        {
            Log.Error(x, "Error while showing filters");
        }
    }

    private void OnSupplyEndedMessageHandler()
    {
        if (mStateService.SelectedRepository == null || mStateService.CurrentItemsContainer == null)
        {
            return;
        }

        var container = mStateService.CurrentItemsContainer;

        // when filters should be shown, most of the models will not be present in the current container.
        // so wait until the last item has been added
        if (container.Count < 2)
        {
            // The wait ends in OnItemsContainerCollectionChangedEventHandler once the count
            // exceeds two, or ends when the container stops being current.
            container.CollectionChanged += OnItemsContainerCollectionChangedEventHandler;

            return;
        }

        ShowTooltips(container);
    }

    private void OnSelectedRepositoryChangedEventHandler(object? sender, SelectedRepositoryChangedEventArgs e)
    {
        foreach (var tooltip in mTooltips)
        {
            tooltip.Reset();
        }
    }

    private void OnCurrentItemsContainerChangedEventHandler(object? sender, OldNewValueEventArgs<IItemsContainer?> e)
    {
        if (e.OldValue != null)
        {
            // Drops a wait left on the old container by OnSupplyEndedMessageHandler, so a later
            // change there cannot show tooltips for a container that is no longer current.
            e.OldValue.CollectionChanged -= OnItemsContainerCollectionChangedEventHandler;
        }
    }

    private void OnItemsContainerCollectionChangedEventHandler(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        var container = (IItemsContainer)sender!;

        // make sure the container has the supplied models
        if (container.Count > 2)
        {
            // Unsubscribes before showing, so later additions do not start another scan of the
            // same container.
            container.CollectionChanged -= OnItemsContainerCollectionChangedEventHandler;
            ShowTooltips(container);
        }
    }

}

/// <summary>
/// Outcome of a tooltip's scan: which tooltip it is, whether to show it and, when it should be
/// shown, the filter ID to pass to Show.
/// </summary>
internal class ByTypeFilterTooltipProcessResult
{
    #region public properties
    public IByTypeFilterTooltip Tooltip { get; private set; }
    public string? FilterID { get; private set; }

    public bool ShowTooltip { get; private set; }

    #endregion
    public static ByTypeFilterTooltipProcessResult ShouldShowTooltip(IByTypeFilterTooltip tooltip, string? data)
    {
        return new ByTypeFilterTooltipProcessResult(tooltip, true, data);
    }

    public static ByTypeFilterTooltipProcessResult ShouldNotShowTooltip(IByTypeFilterTooltip tooltip)
    {
        return new ByTypeFilterTooltipProcessResult(tooltip, false, null);
    }

    private ByTypeFilterTooltipProcessResult(IByTypeFilterTooltip tooltip, bool showTooltip, string? filterID)
    {
        Tooltip = tooltip;
        ShowTooltip = showTooltip;
        FilterID = filterID;
    }
}
