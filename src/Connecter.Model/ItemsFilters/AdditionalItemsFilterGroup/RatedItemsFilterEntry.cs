/*
 * Fixed rated-filter entry bound to one rating. It takes its ordering and icon data from that
 * rating's display data and forwards activation changes to its owning filter.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;

  internal class RatedItemsFilterEntry : AdditonalItemsFilterDynamicEntryBase
  {
    private readonly RatedItemsFilter mFilter;
    internal ItemRating Rating { get; private set; }

    public RatedItemsFilterEntry(RatedItemsFilter filter, ItemRatingDisplayData displayData, bool isValid, bool isActive) : base(isValid, isActive)
    {
      this.Rating = displayData.Rating;
      this.mFilter = filter;

      this.mOrderingPriority = displayData.OrderingPriority;
      this.mIconData = new DynamicFilterIconData(displayData.Icon, displayData.Color, displayData.BackgroundColor);
    }

    public override void Activate()
    {
      // The entry sets IsActive itself, because ActivateEntries does not touch it.
      this.IsActive = true;
      this.mFilter.ActivateEntries(new[] { this });
    }

    /// <summary>
    /// Returns false and does nothing when already inactive; otherwise clears IsActive, has the
    /// filter drop the rating and returns true.
    /// </summary>
    public override bool Deactivate()
    {
      if(this.IsActive)
      {
        this.IsActive = false;
        mFilter.DeactivateEntries(new[] { this });
        return true;
      }

      return false;
    }
  }
}
