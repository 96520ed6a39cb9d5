/*
 * Offers portrait, landscape and square entries and builds an ItemsFilter that passes an image or
 * video item when its aspect ratio's orientation equals that of any active entry. Entries are
 * fixed at construction. The filter starts disabled and is enabled once the metadata registry
 * raises an aspect-ratio change.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Immutable;
using System.Linq;
namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal class ByImageOrientation : MetadataFilterBase
    {
        private const string FilterID = "526bff2d-307a-4860-a795-b997634b808e";

        private readonly IVideoFilesManager mVideoFilesManager;
        private readonly IImageFilesManager mImageFilesManager;
        /// <summary>
        /// Each ratio here only carries its Orientation; matching never compares the ratios
        /// themselves.
        /// </summary>
        private readonly AspectRatio[] AspectRatios = new[]
        {
            AspectRatio.Portrait,
            AspectRatio.Landscape,
            AspectRatio.One,
        };

        public ByImageOrientation(
            IVideoFilesManager videoFilesManager,
            IImageFilesManager imageFilesManager,
            ItemsFiltersPluginGroupBase group,
            double orderingPriority)
            : base(group, FilterID)
        {
            mVideoFilesManager = videoFilesManager;
            mImageFilesManager = imageFilesManager;
            mIsEnabled = false;
            OrderingPriority = orderingPriority;
            DisplayName = "Orientation";
            // Entry labels are the orientation enum names, not width-height strings.
            mEntries = AspectRatios.Select(r =>
            {
                var entry = new ByMetadataFilterEntry<AspectRatio>(
                    this,
                    r.Orientation.ToString(),
                    1,
                    r);

                return (IDynamicFilterPluginEntry)entry;
            }).ToImmutableArray();

            MetadataRegistry.FilePathAspectRatioChanged += OnMetadataRegistryAspectRatiosChangedEventHandler;
        }

        public override ItemsFilter CreateFilter()
        {
            // Active entries are captured at this point, so toggling entries later takes effect
            // only through a new CreateFilter call.
            var activeRatios = mEntries
                .Where(e => e.IsActive)
                .Select(e => ((ByMetadataFilterEntry<AspectRatio>)e).Data)
                .ToList();

            return new ItemsFilter(
                this,
                IsInverted,
                (item, filter) =>
                {
                    if (mImageFilesManager.IsImage(item)
                        || mVideoFilesManager.IsVideo(item))
                    {
                        var aspectRatio = GetAspectRatio(item);
                        // The comparison uses Orientation only, so an entry matches every item
                        // that shares its orientation, not just its exact ratio. With no active
                        // entry nothing passes.
                        if (activeRatios.Any() && activeRatios.Any(s => s.Orientation == aspectRatio.Orientation))
                        {
                            return true;
                        }
                    }

                    return false;
                },
                (item, filter) => TargetsItem(item, filter.IsInverted));
        }

        protected override bool TargetsItemCore(IBaseItem item)
        {
            return mImageFilesManager.IsImage(item)
                || mVideoFilesManager.IsVideo(item);
        }

        private AspectRatio GetAspectRatio(IBaseItem item)
        {
            return MetadataRegistry.TryGetAspectRadio(item.FilePath);
        }

        /// <summary>
        /// Any registry change only enables the filter; the three entries never change.
        /// </summary>
        private void OnMetadataRegistryAspectRatiosChangedEventHandler(object sender, EventArgs e)
        {
            IsEnabled = true;
        }
    }
}
