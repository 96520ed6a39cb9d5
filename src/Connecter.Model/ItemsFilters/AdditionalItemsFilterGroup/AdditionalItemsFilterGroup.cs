using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.Items;
using Connecter.Services;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    /// <summary>
    /// Holds the additional filters (starred, tagged, rated, collections, custom properties,
    /// previews, feedback, versions, hidden, missing). Hidden and missing assets are left out
    /// unless the additional filters settings show them or their own filter is active.
    /// </summary>
    [Export(typeof(IItemsFiltersPluginGroup)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class AdditionalItemsFilterGroup : ItemsFiltersPluginGroupBase
    {
        private readonly AdditionalItemsFiltersSettings mSettings;

        public override FilterPluginType FilterPluginType
        {
            get { return FilterPluginType.Additional; }
        }

        [ImportingConstructor]
        public AdditionalItemsFilterGroup(
            IDispatcherService dispatcher,
            IIconsProvider iconsProvider,
            IItemRatingDisplayDataProvider itemRatingDisplayDataProvider,
            IItemCollectionsContainer itemCollectionsContainer,
            IVersionControlSystem versionControlSystem,
            IItemTypeSystem typeSystem,
            IWorkspaceServiceProvider workspaceServiceProvider,
            AdditionalItemsFiltersSettings settings)
        {
            mSettings = settings;

            mAllFilters.AddRange(new ItemsFilterPluginBase[]
            {
                new StarredItemsFilter(this, dispatcher),
                new TaggedItemsFilter(this, iconsProvider, dispatcher),
                new RatedItemsFilter(this, dispatcher, itemRatingDisplayDataProvider),
                new ByCollectionsFilter(this, dispatcher, itemCollectionsContainer),
                new ByCustomPropertiesItemsFilter(this, dispatcher),
                new ByPreviewsItemsFilter(typeSystem, dispatcher, workspaceServiceProvider, this),
                new ByHasFeedbackItemsFilter(this, dispatcher),
                new ByVersionItemsFilter(this, dispatcher, versionControlSystem),
                new HiddenItemsFilter(this, dispatcher),
                new MissingItemsFilter(this, dispatcher)
            });

            // Showing or hiding hidden/missing assets changes what passes the group.
            mSettings.PropertyChanged += (s, e) => RaiseActiveFiltersChanged();
        }

        public override IItemsFilterGroup CreateFilterGroup()
        {
            return CreateFilterGroup(this, mActiveFilters.Select(f => f.CreateFilter()), mSettings.ToOptions());
        }

        /// <summary>
        /// The additional filters as they are when built: an item passes when it passes every
        /// active filter, and a hidden (missing) item only when the options show hidden (missing)
        /// items or the hidden (missing) filter is among the active ones.
        /// </summary>
        internal static FiltersGroup CreateFilterGroup(IItemsFiltersPluginGroup group, IEnumerable<ItemsFilter> activeFilters, AdditionalItemsFiltersOptions options)
        {
            var filterGroup = new FiltersGroup(group, (filters, item) =>
                (!item.IsHidden || options.HasFlag(AdditionalItemsFiltersOptions.ShowHiddenItems) || filters.Any(f => f.FilterPlugin is HiddenItemsFilter))
                && (!item.IsFileMissingInFS || options.HasFlag(AdditionalItemsFiltersOptions.ShowMissingItems) || filters.Any(f => f.FilterPlugin is MissingItemsFilter))
                && filters.All(f => f.PassesFilter(item)));
            foreach (var filter in activeFilters)
                filterGroup.Add(filter);
            return filterGroup;
        }
    }
}
