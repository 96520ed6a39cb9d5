/*
 * Builds the "Video duration" filter with four duration ranges, the last open up to
 * TimeSpan.MaxValue. Only items whose extension the video files manager reports as video are
 * targeted. A created filter matches such an item when the duration the registry holds for its
 * path lies in any active range. It starts disabled and is enabled by the registry's video
 * duration change event.
 */
using Connecter.Common;
using Connecter.Model.BusinessObjects;

using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
	/// <summary>
	/// ItemsFilterPlugin class for filtering by video duration.
	/// </summary>
	internal class ByVideoDurationFilter : MetadataFilterBase
	{
		#region Constants

		private const string FilterID = "be4760f4-73f9-47a2-bf88-e47936fe5df1";

		#endregion Constants

		#region Fields

		private readonly IVideoFilesManager mVideoFilesManager;

		#endregion Fields

		#region Constructors

		public ByVideoDurationFilter(IVideoFilesManager videoFilesManager, ItemsFiltersPluginGroupBase group, double orderingPriority)
			: base(group, FilterID)
		{
			mVideoFilesManager = videoFilesManager;
			mIsEnabled = false;
			OrderingPriority = orderingPriority;
			DisplayName = "Video duration";

			// Bounds are parsed with the invariant culture so the result does not depend on the
			// user's culture settings; each lower bound starts one second after the previous upper
			// bound, for example 00:01:00 and then 00:01:01.
			mEntries = ImmutableArray.Create<IDynamicFilterPluginEntry>(
				new ByMetadataFilterEntry<Range<TimeSpan>>(this, "< 1 min", 10, new Range<TimeSpan>(TimeSpan.Zero, TimeSpan.Parse("00:01:00", CultureInfo.InvariantCulture))),
				new ByMetadataFilterEntry<Range<TimeSpan>>(this, "1 min > 10 min", 10, new Range<TimeSpan>(TimeSpan.Parse("00:01:01", CultureInfo.InvariantCulture), TimeSpan.Parse("00:10:00", CultureInfo.InvariantCulture))),
				new ByMetadataFilterEntry<Range<TimeSpan>>(this, "10 min > 1h", 20, new Range<TimeSpan>(TimeSpan.Parse("00:10:01", CultureInfo.InvariantCulture), TimeSpan.Parse("01:00:00", CultureInfo.InvariantCulture))),
				new ByMetadataFilterEntry<Range<TimeSpan>>(this, "> 1h", 30, new Range<TimeSpan>(TimeSpan.Parse("1:00:01", CultureInfo.InvariantCulture), TimeSpan.MaxValue)));

			MetadataRegistry.FilePathVideoDurationChanged += OnMetadataRegistryFilePathVideoDurationChangedEventHandler;
		}

		#endregion Constructors

		#region Methods

		public override ItemsFilter CreateFilter()
		{
			// Active ranges are fixed when the filter is created; the cast matches the entry type
			// built in the constructor.
			var activeRanges = mEntries.Where(e => e.IsActive).Select(e => ((ByMetadataFilterEntry<Range<TimeSpan>>)e).Data).ToArray();

			return new ItemsFilter(this, IsInverted, (item, filter) =>
				{
					// The video check comes first, so non-video items return false even when
					// ranges are active.
					if (mVideoFilesManager.IsVideo(item.Extension) && activeRanges.Any())
					{
						var duration = GetDuration(item);
						return activeRanges.Any(r => r.IsInRange(duration));
					}

					return false;
				}, (item, filter) => TargetsItem(item, filter.IsInverted));
		}

		protected override bool TargetsItemCore(IBaseItem item)
		{
			return mVideoFilesManager.IsVideo(item.Extension);
		}

		private TimeSpan GetDuration(IBaseItem item)
		{
			return MetadataRegistry.TryGetVideoDuration(item.FilePath);
		}

		private void OnMetadataRegistryFilePathVideoDurationChangedEventHandler(object sender, EventArgs e)
		{
			IsEnabled = true;
		}

		#endregion Methods
	}
}
