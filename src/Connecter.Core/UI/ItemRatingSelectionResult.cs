/*
 * Represents whether a rating was selected: the shared NoSelectedRating instance has a null
 * ItemRating, and WithRating wraps a given value; the private constructor makes these two the only
 * ways to get an instance.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI {
    public class ItemRatingSelectionResult {
        public static ItemRatingSelectionResult NoSelectedRating = new ItemRatingSelectionResult();

        public static ItemRatingSelectionResult WithRating(ItemRating itemRating) {
            return new ItemRatingSelectionResult {
                ItemRating = itemRating
            };
        }

        public bool HasSelectedRating {
            // True only for instances made by WithRating.
            get { return ItemRating.HasValue; }
        }

        public ItemRating? ItemRating {
            get;
            private set;
        }

        // NOTE: Keep constructor private to avoid incorrect initialization
        private ItemRatingSelectionResult() { }
    }
}
