/*
 * Builds filter entries by renderer from items' file format data. Each format whose renderer value
 * is neither null nor none yields an entry: its ID is the renderer's initials, its label is the
 * renderer's name, and the initials also appear as a second value on the entry. A file format
 * passes the filter when its renderer initials are among the active entry IDs. The base class
 * calls these overrides; this class only supplies the renderer-specific parts.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.ItemsFilters {
    internal class ByRendererItemsFilter : SubfilterItemsFilterBase {
        /// <summary>
        /// This fixed ID is passed to the base constructor to identify this filter.
        /// </summary>
        public const string FilterID = "b6fed590-250c-4827-a5e1-81209309e04c";

        public ByRendererItemsFilter(ModelItemsSubfilterFiltersGroup group, IDispatcherService dispatcher)
            : base(group, dispatcher, FilterID) {
            DisplayName = "RENDERERS";
            OrderingPriority = 30;
        }

        protected override string PropertyName {
            get { return ModelFileFormatDataProperties.Renderer; }
        }

        /// <summary>
        /// Every item is accepted here, so selection happens only at the file format data level.
        /// </summary>
        protected override bool TargetsItem(IBaseItem item) {
            return true;
        }

        protected override bool TargetsFileFormatData(FileFormatData fileFormatData) {
            return fileFormatData.ContainsProperty(ModelFileFormatDataProperties.Renderer) &&
                !fileFormatData.GetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer).IsNullOrNone();
        }

        /// <summary>
        /// Entries are keyed by initials, so two renderers sharing the same initials produce the
        /// same entry ID.
        /// </summary>
        protected override string GetEntryID(FileFormatData fileFormatData) {
            return fileFormatData.GetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer).Initials;
        }
        protected override DynamicFilterEntry CreateEntry(FileFormatData fileFormatData) {
            RendererInfo rendererInfo = null;
            // TryGetPropertyValue guards against a missing property. A null or none renderer
            // returns null instead of an entry.
            if (fileFormatData.TryGetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer, out rendererInfo) && !rendererInfo.IsNullOrNone()) {
                return new DynamicFilterEntry(this, GetEntryID(fileFormatData), rendererInfo.Name,
                    rendererInfo.Initials);
            }
            return null;
        }

        protected override bool PassesFilter(IEnumerable<string> activeEntries, FileFormatData fileFormatData) {
            // Matching uses the initials, the same value GetEntryID returns, so active entry IDs
            // line up with this lookup.
            return activeEntries.Contains(fileFormatData.GetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer).Initials);
        }
    }
}
