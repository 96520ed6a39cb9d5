/*
 * Filters the items view by plugin filter groups. The constructor attaches every filter to the
 * items container and subscribes to group and filter events. Each event re-runs filtering, while
 * search-string changes are delayed so that a burst of edits triggers one pass. FilterItems keeps
 * an item only if it passes every group. On dispose, the stage cancels any pending delayed pass,
 * unsubscribes and detaches the filters, mirroring the constructor.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.ViewModels
{
    class ItemsViewPipelineItemsFiltersStage : ItemsViewPipelineFiltersStageBase
    {
        /// <summary>
        /// The quiet period that must follow a search-string change before filtering runs.
        /// </summary>
        static readonly TimeSpan SearchStringFilteringDelay = TimeSpan.FromSeconds(0.7);

        readonly IEnumerable<IItemsFiltersPluginGroup> mFilterPluginGroups;
        /// <summary>
        /// Belongs to the single pending delayed pass. It is null when none is pending and is
        /// replaced on each search change.
        /// </summary>
        CancellationTokenSource mDelayedFilteringTokenSource;

        public ItemsViewPipelineItemsFiltersStage(IEnumerable<IItemsFiltersPluginGroup> filterPluginGroups, IItemsContainer itemsContainer)
            : base(itemsContainer)
        {
            mFilterPluginGroups = filterPluginGroups;
            foreach (var filter in mFilterPluginGroups.SelectMany(g => g.AllFilters))
            {
                filter.AttachToContainer(itemsContainer);
            }
            AttachToActiveFiltersChangedEvent();
        }

        protected override ImmutableArray<ItemSupplyResult> FilterItems(IEnumerable<ItemSupplyResult> items)
        {
            // Filters are fetched once per call. If there are no groups, All returns true and
            // every item passes.
            var filterGroup = mFilterPluginGroups.GetFilters();
            return items.Where(r => filterGroup.All(g => g.PassesGroup(r.Result))).ToImmutableArray();
        }

        void CancelDelayedFiltering()
        {
            if (mDelayedFilteringTokenSource != null)
            {
                mDelayedFilteringTokenSource.Cancel();
                mDelayedFilteringTokenSource.Dispose();
                mDelayedFilteringTokenSource = null;
            }
        }

        void AttachToActiveFiltersChangedEvent()
        {
            foreach (var group in mFilterPluginGroups)
            {
                // Removing the handler before adding it keeps each group from being subscribed
                // twice.
                group.ActiveFiltersChanged -= OnActiveFiltersChangedEventHandler;
                group.ActiveFiltersChanged += OnActiveFiltersChangedEventHandler;
                var groupWithSearch = group as IItemsSearchFilterPluginGroup;
                if (groupWithSearch != null)
                {
                    groupWithSearch.SearchStringChanged -= OnSearchStringChangedEventHandler;
                    groupWithSearch.SearchStringChanged += OnSearchStringChangedEventHandler;
                }

                foreach (var filter in group.AllFilters)
                {
                    // Only an "IsInverted" change re-runs filtering. Other property changes are
                    // ignored.
                    filter.PropertyChanged += OnFilterPropertyChangedEventHandler;
                    filter.ItemsAvailableForFiltering += OnDynamicFilterItemsAvailableForFilteringEventHandler;
                    var dynamicFilter = filter as IDynamicItemsFilterPlugin;
                    if (dynamicFilter != null)
                    {
                        dynamicFilter.ActiveEntriesChanged += OnDynamicFilterActiveEntriesChangedEventHandler;
                    }
                }
            }
        }

        void DetachFromActiveFiltersChangedEvent()
        {
            foreach (var group in mFilterPluginGroups)
            {
                group.ActiveFiltersChanged -= OnActiveFiltersChangedEventHandler;
                var groupWithSearch = group as IItemsSearchFilterPluginGroup;
                if (groupWithSearch != null)
                {
                    groupWithSearch.SearchStringChanged -= OnSearchStringChangedEventHandler;
                }

                foreach (var filter in group.AllFilters)
                {
                    filter.PropertyChanged -= OnFilterPropertyChangedEventHandler;
                    filter.ItemsAvailableForFiltering -= OnDynamicFilterItemsAvailableForFilteringEventHandler;
                    var dynamicFilter = filter as IDynamicItemsFilterPlugin;
                    if (dynamicFilter != null)
                    {
                        dynamicFilter.ActiveEntriesChanged -= OnDynamicFilterActiveEntriesChangedEventHandler;
                    }
                }
            }
        }

        void OnActiveFiltersChangedEventHandler(object sender, EventArgs e)
        {
            FilterItems();
        }

        void OnDynamicFilterItemsAvailableForFilteringEventHandler(object sender, EventArgs e)
        {
            FilterItems();
        }

        void OnSearchStringChangedEventHandler(object sender, OldNewValueEventArgs<string> e)
        {
            // Cancelling and disposing the previous source before creating a new one leaves only
            // the latest 0.7-second delay tied to a live token.
            CancelDelayedFiltering();
            mDelayedFilteringTokenSource = new CancellationTokenSource();
            var token = mDelayedFilteringTokenSource.Token;
            // The continuation runs on TaskScheduler.Default, the thread pool, so filtering here
            // can run off the thread that raised the change.
            Task.Delay(SearchStringFilteringDelay, token).WhenDone(() =>
                {
                    FilterItems();
                }, token, TaskScheduler.Default);
        }

        void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInverted")
            {
                FilterItems();
            }
        }

        void OnDynamicFilterActiveEntriesChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FilterItems();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Cancelling here stops a pending search-delayed pass from being tied to a live token
            // after disposal.
            CancelDelayedFiltering();
            DetachFromActiveFiltersChangedEvent();
            foreach (var item in mFilterPluginGroups.SelectMany(g => g.AllFilters))
            {
                item.DetachFromContainer();
            }
        }
    }
}
