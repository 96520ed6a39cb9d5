/*
 * Collects the per-rating count deltas from one background pass of the rated filter, holding one
 * ItemRatingChangeData per rating it touches.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model.BusinessObjects;
  using System.Collections.Generic;

  class ItemRatingChangeData
  {
    public readonly ItemRating Rating;
    public int ItemsCountDelta;

    public ItemRatingChangeData(ItemRating tag)
    {
      this.Rating = tag;
    }
  }

  class RatedItemsFilterContainerChange : AdditionalFilterContainerChange
  {
    public readonly Dictionary<ItemRating, ItemRatingChangeData> ItemRatingChanges;

    public RatedItemsFilterContainerChange(bool isFilterInverted) : base(isFilterInverted)
    {
      this.ItemRatingChanges = new Dictionary<ItemRating, ItemRatingChangeData>();
    }

    /// <summary>
    /// A rating's record is created on first touch, so a rating decremented once and incremented
    /// once ends at delta 0 yet still appears in ItemRatingChanges.
    /// </summary>
    public void IncrementCountDelta(ItemRating rating, int count = 1)
    {
      ItemRatingChangeData data = null;
      if (!this.ItemRatingChanges.TryGetValue(rating, out data))
      {
        data = new ItemRatingChangeData(rating);
        this.ItemRatingChanges.Add(rating, data);
      }

      data.ItemsCountDelta += count;
    }

    /// <summary>
    /// Mirrors IncrementCountDelta; a record that starts here goes negative, for example -1 after
    /// one removed item.
    /// </summary>
    public void DecrementCountDelta(ItemRating rating, int count = 1)
    {
      ItemRatingChangeData data = null;
      if (!this.ItemRatingChanges.TryGetValue(rating, out data))
      {
        data = new ItemRatingChangeData(rating);
        this.ItemRatingChanges.Add(rating, data);
      }

      data.ItemsCountDelta -= count;
    }
  }
}
