/*
 * Holds a pair of item ratings, the previous and the new one, each set once at construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public class ItemRatingChange
	{
		public ItemRating OldRating { get; private set; }
		public ItemRating NewRating { get; private set; }

		public ItemRatingChange(ItemRating oldRating, ItemRating newRating)
		{
			this.OldRating = oldRating;
			this.NewRating = newRating;
		}
	}
}
