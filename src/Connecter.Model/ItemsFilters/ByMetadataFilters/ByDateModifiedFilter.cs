/*
 * Builds the "Date modified" filter, whose entries are date ranges: today, yesterday, the current
 * month, each earlier month of this year and the ten years before it. CreateFilter snapshots the
 * active ranges and matches an item when its modified date falls in any of them. That date is read
 * from the registry for files missing on disk and from the file description otherwise. The filter
 * starts disabled and turns on when the registry reports changed write times.
 */
using Connecter.Common;
using Connecter.Model.BusinessObjects;

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using sybelio.Diagnostics;
using Connecter;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
	/// <summary>
	/// ItemsFilterPlugin class for filtering by date modified.
	/// </summary>
	internal class ByDateModifiedFilter : MetadataFilterBase
	{
		#region Constants

		private const string FilterID = "16a836cb-5e98-4aba-bb41-e00fe74167b0";

		/// <summary>
		/// The number of year for list of date range filter.
		/// </summary>
		private const int NumberOfYear = 10;

		#endregion Constants

		#region Constructors

		public ByDateModifiedFilter(ItemsFiltersPluginGroupBase group, double orderingPriority)
			: base(group, FilterID)
		{
			mIsEnabled = false;
			OrderingPriority = orderingPriority;
			DisplayName = "Date modified";

			var filters = ImmutableArray.CreateBuilder<IDynamicFilterPluginEntry>();

			var now = DateTime.Today;

			filters.Add(new ByMetadataFilterEntry<DateTimeRange>(this, "Today", 1, DateTimeRange.Today()));

			filters.Add(new ByMetadataFilterEntry<DateTimeRange>(this, "Yesterday", 2, DateTimeRange.Yesterday()));

			try
			{
				// The later entries share one counter so they sort after Today (1) and Yesterday
				// (2); for example, on the 15th of March, "Earlier in March" gets 10, February 11,
				// January 12 and the ten year entries 13 to 22.
				var orderingPriority1 = 10d;

				// On the first of the month there is no earlier day, so this entry is left out and
				// the month entries start at 10.
				if (now.Day > 1)
				{
					filters.Add(new ByMetadataFilterEntry<DateTimeRange>(this, String.Format("Earlier in {0}", now.Month.GetMonthName()), orderingPriority1, DateTimeRange.Month(now.Year, now.Month)));
					orderingPriority1++;
				}

				var month = now.Month - 1;
				while (month > 0)
				{
					filters.Add(new ByMetadataFilterEntry<DateTimeRange>(this, IntExtensions.GetMonthName(month), orderingPriority1, DateTimeRange.Month(now.Year, month)));
					month--;
					orderingPriority1++;
				}

				var year = now.Year - 1;
				for (var i = 0; i < NumberOfYear; i++)
				{
					filters.Add(new ByMetadataFilterEntry<DateTimeRange>(this, year.ToString(), orderingPriority1, DateTimeRange.Year(year)));
					year--;
					orderingPriority1++;
				}
			}
			catch (Exception e)
			{
				// If building fails partway, the entries added so far are still kept below;
				// logging runs on a separate task so the constructor does not wait for it.
				Task.Run(() => Log.Error(e, "Error while initialing ByDateModifiedFilter"));
			}

			mEntries = filters.ToImmutable();

			MetadataRegistry.LastWriteTimesChanged += OnLastWriteTimesChangedEventHandler;
		}

		#endregion Constructors

		#region Methods

		public override ItemsFilter CreateFilter()
		{
			// Active entries are captured once here, so activating entries later needs a new
			// filter; with none active, no item matches.
			var activeFilters = mEntries.Where(e => e.IsActive).Select(e => ((ByMetadataFilterEntry<DateTimeRange>)e).Data).ToList();

			return new ItemsFilter(this, IsInverted, (item, filter) =>
				{
					if (activeFilters.Any())
					{
						var dateModified = GetDateModified(item);

						return activeFilters.Any(s => s.IsInRange(dateModified));
					}

					return false;
				}, (item, filter) => TargetsItem(item, filter.IsInverted));
		}

		protected override bool TargetsItemCore(IBaseItem item)
		{
			return true;
		}

		private DateTime GetDateModified(IBaseItem item)
		{
			if (item.IsFileMissingInFS)
			{
				return MetadataRegistry.TryDateModified(item.FilePath);
			}

			return item.FileDescription.LastWriteTime;
		}

		private void OnLastWriteTimesChangedEventHandler(object sender, EventArgs e)
		{
			IsEnabled = true;
		}

		#endregion Methods
	}
}
