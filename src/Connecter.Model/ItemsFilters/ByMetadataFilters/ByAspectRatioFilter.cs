/*
 * Offers a fixed set of aspect-ratio entries (1:1, 1:2, 2:1, 4:3, 16:9) plus an "Other" entry, and
 * turns the active ones into an ItemsFilter over image and video items. The constructor builds the
 * entries once and leaves the filter disabled until the metadata registry reports an aspect-ratio
 * change. CreateFilter reads entry activation when it is called, so later toggles only take effect
 * through a new call.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Immutable;
using System.Linq;
namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal class ByAspectRatioFilter : MetadataFilterBase
    {
        private const string FilterID = "b0e75a41-d576-4010-8610-9caeccc777b3";

        private readonly IVideoFilesManager mVideoFilesManager;
        private readonly IImageFilesManager mImageFilesManager;
        /// <summary>
        /// The known ratios. Besides seeding the entries, this array drives the "Other" test: an
        /// item matches "Other" exactly when its ratio is absent from it.
        /// </summary>
        private readonly AspectRatio[] AspectRatios = new[]
        {
            AspectRatio.One,
            AspectRatio.FromImageWidthAndHeight(1, 2),
            AspectRatio.FromImageWidthAndHeight(2, 1),
            AspectRatio.FromImageWidthAndHeight(4, 3),
            AspectRatio.FromImageWidthAndHeight(16, 9)
        };

        public ByAspectRatioFilter(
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
            DisplayName = "Aspect ratio";
            mEntries = AspectRatios.Select(r =>
            {
                var entry = new ByMetadataFilterEntry<AspectRatio>(
                    this,
                    r.ToWidthHeightDisplayString(),
                    1,
                    r);

                return (IDynamicFilterPluginEntry)entry;
            })
            .Union(new[] { new ByMetadataFilterEntry<AspectRatio>(
                this,
                "Other",
                1,
                AspectRatio.Zero)}).ToImmutableArray();

            MetadataRegistry.FilePathAspectRatioChanged += OnMetadataRegistryAspectRatiosChangedEventHandler;
        }

        public override ItemsFilter CreateFilter()
        {
            var activeRatios = mEntries
                .Where(e => e.IsActive)
                .Select(e => ((ByMetadataFilterEntry<AspectRatio>)e).Data)
                .ToList();

            // "Other" is detected only at the end of the list. mEntries keeps construction order,
            // so "Other" is last whenever it is active. For example, with 4:3 and Other active the
            // list is [4:3, Zero], hasOtherEntry is true, and only 4:3 remains to compare.
            var hasOtherEntry = activeRatios.Count > 0 && activeRatios.Last() == AspectRatio.Zero;

            if (hasOtherEntry)
            {
                activeRatios.RemoveLast();
            }

            return new ItemsFilter(
                this,
                IsInverted,
                (item, filter) =>
                {
                    // With no active entry the predicate rejects every item.
                    if (activeRatios.Any() || hasOtherEntry)
                    {
                        if (mImageFilesManager.IsImage(item)
                            || mVideoFilesManager.IsVideo(item))
                        {
                            var aspectRatio = GetAspectRatio(item);
                            if (activeRatios.Any() && activeRatios.Any(s => s == aspectRatio))
                            {
                                return true;
                            }

                            // Reached only when the item's ratio matched no active ratio. A 3:2
                            // item passes under Other, but a 16:9 item does not, because 16:9 is a
                            // known ratio.
                            if (hasOtherEntry)
                            {
                                return !AspectRatios.Contains(aspectRatio);
                            }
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
        /// Any registry change only enables the filter; the entries stay fixed.
        /// </summary>
        private void OnMetadataRegistryAspectRatiosChangedEventHandler(object sender, EventArgs e)
        {
            IsEnabled = true;
        }
    }
}
