/*
 * Provides the main filter group that filters items by kind: model, material, image, video or
 * other. A helper maps an item type to its filter class and uses that class's full name as the
 * filter ID. The group builds one filter per kind when it is constructed and turns on the first
 * four. SetFilterStates matches the active list to a requested set of active IDs.
 * CreateFilterGroup captures the current filters in an object that passes an item when any active
 * filter accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;

namespace Connecter.Model.ItemsFilters
{
    static class ByTypeFilterInfoProvider
    {
        /// <summary>
        /// The ID is the class's full name, so GetID&lt;T&gt;() and GetID(typeof(T)) return the
        /// same string.
        /// </summary>
        public static string GetID(Type filterType)
        {
            return filterType.FullName;
        }

        public static string GetID<TFilterPlugin>()
        {
            return GetID(typeof(TFilterPlugin));
        }

        public static string GetIDByItemTypeID(ItemTypeID itemTypeID)
        {
            return ByTypeFilterInfoProvider.GetID(GetFilterTypeByItemType(itemTypeID));
        }

        public static string GetIDByItemType(ItemType itemType)
        {
            return ByTypeFilterInfoProvider.GetID(GetFilterTypeByItemType(itemType.TypeID));
        }

        /// <summary>
        /// For example, ItemTypeID.Video maps to VideoItemsFilter, whose full name becomes the
        /// filter ID. Any value not listed returns null.
        /// </summary>
        public static Type GetFilterTypeByItemType(ItemTypeID itemTypeID)
        {
            switch (itemTypeID)
            {
                case ItemTypeID.Model:
                    return typeof(ModelItemsFilter);
                case ItemTypeID.Material:
                    return typeof(MaterialItemsFilter);
                case ItemTypeID.Image:
                    return typeof(ImageItemsFilter);
                case ItemTypeID.Video:
                    return typeof(VideoItemsFilter);
                case ItemTypeID.Other:
                    return typeof(OtherItemsFilter);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Because the creation policy is Shared, MEF gives every importer the same instance, so its
    /// active list is state they all share.
    /// </summary>
    [Export(typeof(IItemsFiltersPluginGroup)), PartCreationPolicy(CreationPolicy.Shared)]
    class ByTypeItemsFiltersGroup : ItemsFiltersPluginGroupBase
    {
        /// <summary>
        /// Consumers receive this object. It holds its own arrays of created filters, so later
        /// activation changes on the group do not affect it.
        /// </summary>
        class ByTypeItemsFiltersGroupFilter : IItemsFilterGroup
        {
            private readonly IEnumerable<ItemsFilter> mAllFilters;
            private readonly IEnumerable<ItemsFilter> mActiveFilters;

            public IItemsFiltersPluginGroup ItemsFiltersPluginGroup { get; private set; }

            public ByTypeItemsFiltersGroupFilter(IItemsFiltersPluginGroup itemsFiltersPluginGroup, IEnumerable<ItemsFilter> activeFilters, IEnumerable<ItemsFilter> allFilters)
            {
                this.ItemsFiltersPluginGroup = itemsFiltersPluginGroup;
                this.mAllFilters = allFilters;
                this.mActiveFilters = activeFilters;
            }

            public bool PassesGroup(IBaseItem item)
            {
                // An item passes when any active filter accepts it. With no active filters, Any
                // returns false and nothing passes.
                return this.mActiveFilters.Any(f => f.PassesFilter(item));
            }
        }

        public override FilterPluginType FilterPluginType
        {
            get
            {
                return FilterPluginType.Main;
            }
        }

        [ImportingConstructor]
        public ByTypeItemsFiltersGroup(IItemTypeSystem typeSystem, Connecter.Services.IDispatcherService dispatcher)
        {
            // Each filter gets this group as its owner, along with the dispatcher and the type
            // system.
            var modelsFilter = new ModelItemsFilter(this, dispatcher, typeSystem);
            var materialsFilter = new MaterialItemsFilter(this, dispatcher, typeSystem);
            var imagesFilter = new ImageItemsFilter(this, dispatcher, typeSystem);
            var videosFilter = new VideoItemsFilter(this, dispatcher, typeSystem);
            var otherItemsFilter = new OtherItemsFilter(this, dispatcher, typeSystem);

            modelsFilter.Initialize();
            materialsFilter.Initialize();
            imagesFilter.Initialize();
            otherItemsFilter.Initialize();
            videosFilter.Initialize();

            // ActivateDefaultFilters depends on this order. The first four filters (model,
            // material, image, video) are the defaults, and the other-items filter starts off.
            this.mAllFilters.Add(modelsFilter);
            this.mAllFilters.Add(materialsFilter);
            this.mAllFilters.Add(imagesFilter);
            this.mAllFilters.Add(videosFilter);
            this.mAllFilters.Add(otherItemsFilter);

            ActivateDefaultFilters();
        }

        public override bool CanDeactivateFilter(string id)
        {
            // This stops the last active filter from being turned off. It returns false only when
            // exactly one filter is active and its ID equals id. With none active, or a different
            // ID, it returns true.
            if (this.mActiveFilters.Count > 1)
            {
                return true;
            }
            return this.mActiveFilters.Count != 1 ||
                    !string.Equals(this.mActiveFilters[0].ID, id);
        }

        public override void ActivateDefaultFilters()
        {
            // Appends without clearing the list. Both calls in this class happen when the active
            // list is empty.
            this.mActiveFilters.AddRange(this.mAllFilters.Take(4));
        }

        public override IItemsFilterGroup CreateFilterGroup()
        {
            // Each filter is copied through CreateFilter and ToArray, which fixes the active set
            // for the returned group.
            return new ByTypeItemsFiltersGroupFilter(
                this,
                this.mActiveFilters.Select(f => f.CreateFilter()).ToArray(),
                this.mAllFilters.Select(f => f.CreateFilter()).ToArray());
        }

        public override void SetFilterStates(IEnumerable<ItemsFilterState> filterStates)
        {
            var allFilterIDs = this.AllFilters.Select(f => f.ID).ToHashSet();
            var activeFilterIDs = filterStates.Where(s => s.IsActive).Select(s => s.FilterID).ToHashSet();

            // Only requested IDs that name one of this group's filters count. If there are none,
            // the method returns without changing anything, so a request that turns every filter
            // off cannot empty the group.
            var filterIDsToChange = allFilterIDs.Intersect(activeFilterIDs);
            if (filterIDsToChange.Any())
            {
                bool filtersChanged = false;

                // Determine all filters to turn on and turn off
                var filtersToTurnOn = new List<ItemsFilterPluginBase>();
                var filtersToTurnOff = new List<ItemsFilterPluginBase>();
                // For example, with Model and Image active and a request for Image and Video,
                // Model goes on the off list and Video on the on list. Image is already active, so
                // it stays.
                foreach (var filter in this.mAllFilters)
                {
                    if (filter.IsActive)
                    {
                        if (!filterIDsToChange.Contains(filter.ID))
                        {
                            filtersToTurnOff.Add(filter);
                        }
                    }
                    else
                    {
                        if (filterIDsToChange.Contains(filter.ID))
                        {
                            filtersToTurnOn.Add(filter);
                        }
                    }
                }

                // Turn on
                foreach (var filter in filtersToTurnOn)
                {
                    // Contains keeps the same filter from being added twice.
                    if (!this.mActiveFilters.Contains(filter))
                    {
                        // A disabled filter is not moved. The requested state is stored in
                        // IsActiveStateWhenDisabled instead, and no change is reported.
                        if (filter.IsEnabled)
                        {
                            this.mActiveFilters.Add(filter);
                            // Each changed filter raises its own IsActive notification. The
                            // group-wide notification is raised once, at the end.
                            filter.RaiseIsActiveChanged();
                            filtersChanged = true;
                        }
                        else
                        {
                            filter.IsActiveStateWhenDisabled = true;
                        }
                    }
                }

                // Turn off
                foreach (var filter in filtersToTurnOff)
                {
                    if (this.mActiveFilters.Contains(filter))
                    {
                        if (filter.IsEnabled)
                        {
                            this.mActiveFilters.Remove(filter);
                            filter.RaiseIsActiveChanged();
                            filtersChanged = true;
                        }
                        else
                        {
                            filter.IsActiveStateWhenDisabled = false;
                        }
                    }
                }

                // If nothing is left active, the four defaults are added back rather than leaving
                // the group empty. Otherwise RaiseActiveFiltersChanged fires only when an enabled
                // filter actually changed.
                if (mActiveFilters.Count == 0)
                {
                    ActivateDefaultFilters();
                }
                else if (filtersChanged)
                {
                    RaiseActiveFiltersChanged();
                }
            }
        }
    }
}
