/*
 * Builds the "Number of faces" filter, whose fixed entries are face-count ranges ending with an
 * open range up to Int64.MaxValue. Only max files are targeted. CreateFilter snapshots the active
 * ranges and matches a max file when the face count the registry holds for its path lies in any of
 * them. The filter starts disabled and is enabled by the registry's face-count change event, which
 * the constructor subscribes to.
 */
using Connecter.Common;
using Connecter.Model.BusinessObjects;

using System;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
	/// <summary>
	/// ItemsFilterPlugin class for filtering by max faces.
	/// </summary>
	internal class ByNumberOfFacesFilter : MetadataFilterBase
	{
		#region Constants

		public const string FilterID = "6957e705-3f96-49df-aa22-424fe1b9a93e";

		#endregion Constants

		#region Constructors

		public ByNumberOfFacesFilter(ItemsFiltersPluginGroupBase group, double orderingPriority)
			: base(group, FilterID)
		{
			mIsEnabled = false;
			OrderingPriority = orderingPriority;
			DisplayName = "Number of faces";

			mEntries = ImmutableArray.Create<IDynamicFilterPluginEntry>(
				new ByMetadataFilterEntry<Range<long>>(this, "< 1000", 10, new Range<long>(0, 1000)),
				new ByMetadataFilterEntry<Range<long>>(this, "1001 > 2000", 20, new Range<long>(1001, 2000)),
				new ByMetadataFilterEntry<Range<long>>(this, "2001 > 10 000", 20, new Range<long>(2001, 10000)),
				new ByMetadataFilterEntry<Range<long>>(this, "10 001 > 50 000", 30, new Range<long>(10001, 50000)),
				new ByMetadataFilterEntry<Range<long>>(this, "50 001 > 100 000", 40, new Range<long>(50001, 100000)),
				new ByMetadataFilterEntry<Range<long>>(this, "100 001 > 200 000", 50, new Range<long>(100001, 200000)),
				new ByMetadataFilterEntry<Range<long>>(this, "200 001 > 500 000", 60, new Range<long>(200001, 500000)),
				new ByMetadataFilterEntry<Range<long>>(this, "500 001 > 1 000 000", 60, new Range<long>(500001, 1000000)),
				new ByMetadataFilterEntry<Range<long>>(this, "1 000 001 > 2 000 000", 70, new Range<long>(1000001, 2000000)),
				new ByMetadataFilterEntry<Range<long>>(this, "2 000 001 > 5 000 000", 80, new Range<long>(2000001, 5000000)),
				new ByMetadataFilterEntry<Range<long>>(this, "5 000 001 > 10 000 000", 90, new Range<long>(5000001, 10000000)),
				new ByMetadataFilterEntry<Range<long>>(this, "> 10 000 001", 100, new Range<long>(10000001, Int64.MaxValue)));

			// The handler only sets IsEnabled to true; nothing in this class sets it back to
			// false.
			MetadataRegistry.FilePathNumberOfFacesChanged += OnMetadataRegistryFilePathNumberOfFacesChangedEventHandler;
		}

		#endregion Constructors

		#region Methods

		public override ItemsFilter CreateFilter()
		{
			// The cast holds because every entry built above is a
			// ByMetadataFilterEntry<Range<long>>; the array is fixed at creation, so later
			// activations need a new filter.
			var activeRanges = mEntries.Where(e => e.IsActive).Select(e => ((ByMetadataFilterEntry<Range<long>>)e).Data).ToArray();

			return new ItemsFilter(this, IsInverted, (item, filter) =>
				{
					// Non-max items, and every item when no range is active, return false before
					// the registry is consulted.
					if (item.IsMaxFile() && activeRanges.Any())
					{
						var numberOfFaces = GetNumberOfFacesCount(item);
						return activeRanges.Any(r => r.IsInRange(numberOfFaces));
					}

					return false;
				}, (item, filter) => TargetsItem(item, filter.IsInverted));
		}

		protected override bool TargetsItemCore(IBaseItem item)
		{
			return item.IsMaxFile();
		}

		private long GetNumberOfFacesCount(IBaseItem item)
		{
			// The count comes from the registry keyed by file path, not from the item itself.
			return MetadataRegistry.TryGetNumberOfFaces(item.FilePath);
		}

		private void OnMetadataRegistryFilePathNumberOfFacesChangedEventHandler(object sender, EventArgs e)
		{
			IsEnabled = true;
		}

		#endregion Methods
	}
}
