/*
 * Ties the by-extension filter to the video item type and the type system's video extension list.
 * It has the label "Vid" and ordering priority 35. Unlike the other type filters, it builds its
 * icon and tooltip once in the constructor and returns the same instances on every read.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.Model.ItemsFilters
{
    internal class VideoItemsFilter : ByTypeItemsFilterBase
    {
        #region Members

        private readonly IconConfiguration mIconConfiguration;
        private readonly TooltipConfiguration mTooltipConfiguration;

        #endregion Members

        #region Properties

        /// <summary>
        /// The base reacts to type-system extension changes only when they carry this value.
        /// </summary>
        protected override ItemTypeID ItemTypeID
        {
            get
            {
                return ItemTypeID.Video;
            }
        }

        public override IconConfiguration IconConfiguration
        {
            get
            {
                return mIconConfiguration;
            }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get
            {
                return mTooltipConfiguration;
            }
        }

        #endregion Properties

        #region Constructors

        public VideoItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem)
            : base(group, dispatcher, itemTypeSystem, "Vid", 35)
        {
            mTooltipConfiguration = new TooltipConfiguration("Filter Video files");
            // The sizes and offsets match those of the image filter's icon; only the resource name
            // differs.
            mIconConfiguration = new IconConfiguration
            {
                IconResourceName = "VedoFilesFilterIconGeometry",
                IconWidth = 24.853,
                IconHeight = 19.452,
                CanvasLeft = 0.073,
                CanvasTop = 2.774
            };
        }

        #endregion Constructors

        protected override IEnumerable<string> GetExtensions()
        {
            // Read by Initialize and again on each video extension change.
            return mTypeSystem.VideoFileExtensions;
        }
    }
}
