/*
 * Ties the by-extension filter to the model item type and the type system's model extension list.
 * It has the label "3D", ordering priority 10, and its own icon and tooltip. The base class does
 * all the counting and activation; this class only supplies the type, the extension source and its
 * display settings.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.ItemsFilters
{
    internal class ModelItemsFilter : ByTypeItemsFilterBase
    {
        #region Properties

        /// <summary>
        /// The base reacts to type-system extension changes only when they carry this value.
        /// </summary>
        protected override ItemTypeID ItemTypeID
        {
            get
            {
                return ItemTypeID.Model;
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
                    IconResourceName = "3DFilesFilterIconGeometry",
                    IconWidth = 21.214,
                    IconHeight = 24.905,
                    CanvasLeft = 1.893,
                    CanvasTop = 0.048
                };
            }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get
            {
                return new TooltipConfiguration
                {
                    Tooltip = "Filter 3D files"
                };
            }
        }

        #endregion Properties

        #region Constructors

        public ModelItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem)
            : base(group, dispatcher, itemTypeSystem, "3D", 10)
        {
        }

        #endregion Constructors

        protected override IEnumerable<string> GetExtensions()
        {
            // Read by Initialize and again on each model extension change.
            return mTypeSystem.ModelFileExtensions;
        }
    }
}
