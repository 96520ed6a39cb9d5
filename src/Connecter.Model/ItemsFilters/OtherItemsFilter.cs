/*
 * Filters items of the "Other" type, handing its label and the number 40 to the by-type base class
 * and taking its extension list from the item type system.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.ItemsFilters
{
    class OtherItemsFilter : ByTypeItemsFilterBase
    {
        protected override ItemTypeID ItemTypeID => ItemTypeID.Other;

        /// <summary>
        /// A new IconConfiguration is built on every read, so callers never share one instance.
        /// </summary>
        public override IconConfiguration IconConfiguration => new IconConfiguration
        {
            IconResourceName = "OtherFilesFilterIconGeometry",
            IconWidth = 20.864,
            IconHeight = 24.158,
            CanvasLeft = 2.068,
            CanvasTop = 0.421
        };

        public override TooltipConfiguration TooltipConfiguration => new TooltipConfiguration
        {
            Tooltip = "Filter Other files"
        };

        public OtherItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem) : base(group, dispatcher, itemTypeSystem, "Other", 40)
        { }

        /// <summary>
        /// The extensions come from the type system on each call rather than being fixed in this
        /// class.
        /// </summary>
        protected override IEnumerable<string> GetExtensions()
            => mTypeSystem.OtherFileExtensions;
    }
}
