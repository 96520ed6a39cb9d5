/*
 * Assembles the metadata filters into one shared, MEF-exported group and evaluates the active ones
 * together. ByMetadataFiltersGroup creates the resolution, aspect-ratio, orientation, face-count,
 * video-duration and date-modified filters with rising ordering priorities. CreateFilterGroup
 * turns each active filter into an ItemsFilter, and ByMetadataFilterGroup.PassesGroup combines
 * their verdicts for one item.
 */
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;
using System.Linq;
namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    [Export(typeof(IItemsFiltersPluginGroup)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class ByMetadataFiltersGroup : ItemsFiltersPluginGroupBase
    {
        public override FilterPluginType FilterPluginType
        {
            get { return FilterPluginType.Metadata; }
        }

        [ImportingConstructor]
        public ByMetadataFiltersGroup(
            IVideoFilesManager videoFilesManager,
            IImageFilesManager imageFilesManager)
        {
            // The ordering priorities 10 through 40 fix the order of the filters, and every filter
            // that needs the managers receives the same injected instances.
            mAllFilters.AddRange(new ItemsFilterPluginBase[]
            {
                new ByImageResolutionFilter(
                    videoFilesManager,
                    imageFilesManager,
                    this, 10),
                new ByAspectRatioFilter(
                    videoFilesManager,
                    imageFilesManager,
                    this, 15),
                new ByImageOrientation(
                    videoFilesManager,
                    imageFilesManager,
                    this, 17),
                new ByNumberOfFacesFilter(
                    this, 20),
                new ByVideoDurationFilter(
                    videoFilesManager,
                    this, 30),
                new ByDateModifiedFilter(
                    this, 40)
            });
        }

        public override IItemsFilterGroup CreateFilterGroup()
        {
            // ToArray builds every ItemsFilter once here, so the group is a snapshot of the
            // filters active at this moment.
            return new ByMetadataFilterGroup(
                this,
                mActiveFilters.Select(f => f.CreateFilter()).ToArray());
        }

        /// <summary>
        /// No filter states are reported for this group.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ItemsFilterState> GetFilterStates()
        {
            return Enumerable.Empty<ItemsFilterState>();
        }
    }

    internal class ByMetadataFilterGroup : IItemsFilterGroup
    {
        public IItemsFiltersPluginGroup ItemsFiltersPluginGroup { get; private set; }

        private readonly System.Collections.Generic.IEnumerable<ItemsFilter> mActiveFilters;

        public ByMetadataFilterGroup(IItemsFiltersPluginGroup itemsFiltersPluginGroup,
            System.Collections.Generic.IEnumerable<ItemsFilter> activeFilters)
        {
            ItemsFiltersPluginGroup = itemsFiltersPluginGroup;
            mActiveFilters = activeFilters;
        }

        /// <summary>
        /// Returns true when no filter is active. Otherwise the result starts false and the filters
        /// are walked in order: a passing filter sets it true, a failing inverted filter sets it
        /// false, and a failing non-inverted filter leaves it unchanged. The last such verdict
        /// wins, so [pass, inverted-fail] fails the item while [inverted-fail, pass] passes it.
        /// </summary>
        public bool PassesGroup(IBaseItem item)
        {
            bool passesGroup = true;

            if (mActiveFilters.Any())
            {
                passesGroup = false;
                foreach (ItemsFilter filter in mActiveFilters)
                {
                    if (filter.PassesFilter(item))
                    {
                        passesGroup = true;
                    }
                    else if (filter.IsInverted)
                    {
                        passesGroup = false;
                    }
                }
            }

            return passesGroup;
        }
    }
}
