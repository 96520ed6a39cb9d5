/*
 * Ordering priorities for the item filters, held as doubles. Fractional values let a filter sit
 * between its neighbours, as ByHasFeedbackItemsFilter does at 67.5, between ByPreviewsItemsFilter
 * at 67.0 and ByVersionItemsFilter at 68.0.
 */
namespace Connecter.Model
{
    static class ItemFiltersOrderingPriority
    {
        public const double StarredItemsFilter = 50.0;
        public const double TaggedItemsFilter = 60.0;
        public const double RatedItemsFilter = 62.0;
        public const double ByCollectionsFilter = 63.0;
        public const double ByCustomPropertiesItemsFilter = 64.0;
        public const double ByDescriptionItemsFilter = 65.0;
        public const double ByPreviewsItemsFilter = 67.0;
        public const double ByHasFeedbackItemsFilter = 67.5;
        public const double ByVersionItemsFilter = 68.0;
        public const double HiddenItemsFilter = 70.0;
        public const double MissingItemsFilter = 80.0;
    }
}
