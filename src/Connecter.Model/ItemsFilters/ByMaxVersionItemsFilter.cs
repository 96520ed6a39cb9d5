/*
 * Groups items that are Max files by the MaxVersion string of their MaxFileFormatData. Each
 * distinct version becomes one dynamic entry, and an item passes when its version is among the
 * active entries. The base class does the counting, threading and activation; this class supplies
 * only the type checks, the entry key and the match.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.ItemsFilters
{
    /// <summary>
    /// Implements a filter that filters items by their max version.
    /// </summary>
    internal class ByMaxVersionItemsFilter : SubfilterItemsFilterBase
    {
        /// <summary>
        /// The filter ID
        /// </summary>
        public const string FilterID = "ed1b2ad2-94e3-4f3d-811f-e0cb060701c8";

        protected override string PropertyName => MaxFileFormatDataProperties.MaxVersion;

        public ByMaxVersionItemsFilter(ModelItemsSubfilterFiltersGroup group, IDispatcherService dispatcher)
            : base(group, dispatcher, FilterID)
        {
            DisplayName = "MAX VERSION";
            OrderingPriority = 10;
        }
        /// <summary>
        /// Only items for which IsMaxFile() is true are considered by this filter at all.
        /// </summary>
        protected override bool TargetsItem(IBaseItem item) => item.IsMaxFile();
        protected override bool TargetsFileFormatData(FileFormatData fileFormatData) => fileFormatData is MaxFileFormatData;

        /// <summary>
        /// The entry key is the raw version string. The base class compares keys ignoring case, so
        /// "2023" and "2023" in another case share one entry.
        /// </summary>
        protected override string GetEntryID(FileFormatData fileFormatData) => ((MaxFileFormatData)fileFormatData).MaxVersion;
        protected override DynamicFilterEntry CreateEntry(FileFormatData fileFormatData)
        {
            var maxInfo = (MaxFileFormatData)fileFormatData;
            // A null or empty version gives no entry. The ordering priority is the string's
            // length, so "2023" sorts with priority 4.
            return !maxInfo.MaxVersion.IsNullOrEmpty() ? new DynamicFilterEntry(this, GetEntryID(maxInfo), maxInfo.MaxVersion, maxInfo.MaxVersion, maxInfo.MaxVersion.Length) : null;
        }
        /// <summary>
        /// When the base passes its HashSet, Enumerable.Contains uses that set's case-insensitive
        /// comparer.
        /// </summary>
        protected override bool PassesFilter(IEnumerable<string> activeEntries, FileFormatData fileFormatData) => activeEntries.Contains(((MaxFileFormatData)fileFormatData).MaxVersion);
    }
}
