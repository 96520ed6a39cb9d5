/*
 * Groups items that Revit supports by the RevitVersion string of their RevitFileFormatData. Each
 * distinct version becomes one dynamic entry, and an item passes when its version is among the
 * active entries. The counting, threading and activation all live in SubfilterItemsFilterBase;
 * this subclass only answers its type checks, key and match.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.ItemsFilters
{
    /// <summary>
    /// Implements a filter that filters items by their revit version.
    /// </summary>
    internal class ByRevitVersionItemsFilter : SubfilterItemsFilterBase
    {
        /// <summary>
        /// The filter ID
        /// </summary>
        public const string FilterID = "cb68fd0c-f829-41ca-b98c-03d770f7c5fd";

        protected override string PropertyName => RevitFileFormatDataProperties.RevitVersion;

        public ByRevitVersionItemsFilter(ModelItemsSubfilterFiltersGroup group, IDispatcherService dispatcher)
            : base(group, dispatcher, FilterID)
        {
            this.DisplayName = "REVIT VERSION";
            this.OrderingPriority = 20;
        }
        /// <summary>
        /// Items are admitted by IsSupportedByRevit(), not by file type.
        /// </summary>
        protected override bool TargetsItem(IBaseItem item) => item.IsSupportedByRevit();
        protected override bool TargetsFileFormatData(FileFormatData fileFormatData) => fileFormatData is RevitFileFormatData;

        /// <summary>
        /// The raw version string is the key, and the base looks it up ignoring case.
        /// </summary>
        protected override string GetEntryID(FileFormatData fileFormatData) => ((RevitFileFormatData)fileFormatData).RevitVersion;
        protected override DynamicFilterEntry CreateEntry(FileFormatData fileFormatData)
        {
            var revitInfo = (RevitFileFormatData)fileFormatData;
            // A null or empty version yields no entry. Ordering priority is the version's length,
            // e.g. "2022" gives 4, so shorter strings sort first.
            return !revitInfo.RevitVersion.IsNullOrEmpty() ? new DynamicFilterEntry(this, GetEntryID(revitInfo), revitInfo.RevitVersion, revitInfo.RevitVersion, revitInfo.RevitVersion.Length) : null;
        }

        /// <summary>
        /// Given the base's case-insensitive HashSet, Contains matches versions ignoring case.
        /// </summary>
        protected override bool PassesFilter(IEnumerable<string> activeEntries, FileFormatData fileFormatData) => activeEntries.Contains(((RevitFileFormatData)fileFormatData).RevitVersion);
    }
}
