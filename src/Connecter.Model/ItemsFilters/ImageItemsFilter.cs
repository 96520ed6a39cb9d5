/*
 * Ties the by-extension filter to the image item type and the type system's image extension list.
 * It has the label "Img", ordering priority 30, and its own icon and tooltip. The base class does
 * all the counting and activation; this class only supplies the type, the extension source and its
 * display settings.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.ItemsFilters
{
    internal class ImageItemsFilter : ByTypeItemsFilterBase
    {
        #region Properties

        /// <summary>
        /// The base reacts to type-system extension changes only when they carry this value.
        /// </summary>
        protected override ItemTypeID ItemTypeID
        {
            get
            {
                return ItemTypeID.Image;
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
                    IconResourceName = "ImageFilesFilterIconGeometry",
                    IconWidth = 24.853,
                    IconHeight = 19.452,
                    CanvasLeft = 0.073,
                    CanvasTop = 2.774
                };
            }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get
            {
                return new TooltipConfiguration
                {
                    Tooltip = "Filter Image files"
                };
            }
        }

        #endregion Properties

        #region Constructors

        public ImageItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem)
            : base(group, dispatcher, itemTypeSystem, "Img", 30)
        {
        }

        #endregion Constructors

        protected override IEnumerable<string> GetExtensions()
        {
            // Read by Initialize and again on each image extension change.
            return mTypeSystem.ImageFileExtensions;
        }
    }
}
