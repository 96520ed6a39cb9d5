/*
 * Ties the by-extension filter to the material item type and the type system's material extension
 * list. It has the label "Mat", ordering priority 20, and its own icon and tooltip. The base class
 * does all the counting and activation; this class only supplies the type, the extension source
 * and its display settings.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.ItemsFilters
{
    internal class MaterialItemsFilter : ByTypeItemsFilterBase
    {
        #region Properties

        /// <summary>
        /// The base reacts to type-system extension changes only when they carry this value.
        /// </summary>
        protected override ItemTypeID ItemTypeID
        {
            get
            {
                return ItemTypeID.Material;
            }
        }

        public override IconConfiguration IconConfiguration
        {
            get
            {
                // A new configuration object is built on each read, so callers never share one
                // instance.
                return new IconConfiguration
                {
                    IconResourceName = "MaterialFilesFilterIconGeometry",
                    IconWidth = 24.533,
                    IconHeight = 24.532,
                    CanvasLeft = .248,
                    CanvasTop = 0.22
                };
            }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get
            {
                return new TooltipConfiguration
                {
                    Tooltip = "Filter Materials"
                };
            }
        }

        #endregion Properties

        #region Constructors

        public MaterialItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem)
            : base(group, dispatcher, itemTypeSystem, "Mat", 20)
        {
        }

        #endregion Constructors

        protected override IEnumerable<string> GetExtensions()
        {
            // Read by Initialize and again on each material extension change.
            return mTypeSystem.MaterialFileExtensions;
        }
    }
}
