/*
 * Lists every image and video size known to the metadata registry as a filter entry and builds an
 * ItemsFilter that passes items whose size equals an active entry's. The filter starts with no
 * entries and disabled. Each size-change notification from the registry rebuilds the whole entry
 * list, raises a removal and then an addition through RaiseEntriesChanged, and enables the filter.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal class ByImageResolutionFilter : MetadataFilterBase
    {
        private const string FilterID = "ac8034ac-e3ca-4c21-86dd-000956ba15fc";

        private readonly IVideoFilesManager mVideoFilesManager;
        private readonly IImageFilesManager mImageFilesManager;

        public ByImageResolutionFilter(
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
            DisplayName = "Size";
            // Stays empty until the first registry notification fills it.
            mEntries = ImmutableArray<IDynamicFilterPluginEntry>.Empty;

            MetadataRegistry.ImageAndVideoSizesChanged += OnMetadataRegistryImageAndVideoSizesChangedEventHandler;
        }

        public override ItemsFilter CreateFilter()
        {
            // Active sizes are captured when the filter is created, so entries toggled afterwards
            // need a new CreateFilter call.
            var activeSizes = mEntries
                .Where(e => e.IsActive)
                .Select(e => ((ByMetadataFilterEntry<System.Windows.Size>)e).Data)
                .ToArray();

            return new ItemsFilter(
                this,
                IsInverted,
                (item, filter) =>
                {
                    // With no active size, every item is rejected.
                    if (activeSizes.Any())
                    {
                        if (mImageFilesManager.IsImage(item)
                            || mVideoFilesManager.IsVideo(item))
                        {
                            var size = GetSize(item);
                            // System.Windows.Size equality compares Width and Height exactly, so
                            // 1920 x 1080 does not match 1920 x 1088.
                            return activeSizes.Any(s => s == size);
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

        private System.Windows.Size GetSize(IBaseItem item)
        {
            return MetadataRegistry.TryGetImageOrVideoSize(item.FilePath);
        }

        private void OnMetadataRegistryImageAndVideoSizesChangedEventHandler(object sender, EventArgs e)
        {
            var entries = new List<IDynamicFilterPluginEntry>();
            var addedSizes = new HashSet<System.Windows.Size>();

            // Sorting before deduplication makes the entries ascend by width, then height. For
            // example, sizes 1920x1080, 640x480, 1920x1080, 1920x1200 give the entries "640 x
            // 480", "1920 x 1080", "1920 x 1200".
            var sortedSizes = MetadataRegistry.GetVideoAndImageSized()
                .OrderBy(s => s.Width)
                .ThenBy(s => s.Height);

            foreach (var size in sortedSizes)
            {
                // HashSet.Add returns false for a size already seen, so each distinct size becomes
                // exactly one entry.
                if (addedSizes.Add(size))
                {
                    entries.Add(new ByMetadataFilterEntry<System.Windows.Size>(
                        this,
                        string.Format("{0} x {1}", size.Width, size.Height),
                        1,
                        size));
                }
            }

            // mEntries is cleared before the Remove notification, so handlers that read
            // DynamicEntries at that moment see an empty list while receiving the old entries.
            if (mEntries.Any())
            {
                var removedEntries = mEntries.ToList();
                mEntries = ImmutableArray<IDynamicFilterPluginEntry>.Empty;
                RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);
            }

            // The new entries are fresh objects that replace the old ones rather than updating
            // them. Add is raised even when the list is empty.
            mEntries = entries.ToImmutableArray();
            RaiseEntriesChanged(NotifyCollectionChangedAction.Add, mEntries.ToList());
            IsEnabled = true;
        }
    }
}
