/*
 * Filter for rated items, with one fixed entry per rating other than None that lets the user
 * narrow matches to chosen ratings. Background hooks collect per-rating count deltas, and
 * UpdateOnMainThread applies them to the total and to each entry. Entries call ActivateEntries and
 * DeactivateEntries, which maintain the active rating set and raise change notifications.
 * CreateFilter snapshots that set into its predicate.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;
  using System;
  using System.Collections.Generic;
  using System.Collections.Immutable;
  using System.Collections.Specialized;
  using System.Linq;

  /// <summary>
  /// It its special in the sense that it is made of fixed dynamics filters. Those filters are not dynamically created/destroyed
  /// </summary>
  class RatedItemsFilter : AdditionalItemsFilterBase<RatedItemsFilterEntry, RatedItemsFilterContainerChange>
  {
    public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.RatedItemsFilter";
    /// <summary>
    /// Built once in the constructor and never replaced; keyed by rating so that count deltas can
    /// find their entry.
    /// </summary>
    private readonly ImmutableDictionary<ItemRating, RatedItemsFilterEntry> mRatingEntryMap;
    /// <summary>
    /// Replaced rather than mutated, so a predicate created earlier keeps the snapshot it captured.
    /// </summary>
    private ImmutableHashSet<ItemRating> mActiveRatings = ImmutableHashSet<ItemRating>.Empty;

    public override string IconResourceName => "AssetRatingIconGeometry";

    public override string DynamicEntriesDisplayName => "RATING";

    protected override string ItemPropertyName => "ItemRating";

    public override IEnumerable<IDynamicFilterPluginEntry> DynamicEntries => this.mRatingEntryMap.Values;

    public RatedItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher, IItemRatingDisplayDataProvider itemRatingDisplayDataProvider) :
      base(group, dispatcher, FilterID, "Rated", "Filter rated assets", true)
    {
      this.OrderingPriority = 62;
      // None is excluded, so every key is a real rating; ToImmutableDictionary throws if the
      // provider lists the same rating twice.
      this.mRatingEntryMap = itemRatingDisplayDataProvider.DiplayDataList.Where(d => d.Rating != ItemRating.None).Select(d => new RatedItemsFilterEntry(this, d, false, false)).ToImmutableDictionary(e => e.Rating);
    }

    protected override bool TargetsItemCore(IBaseItem item)
    {
      return item.ItemRating != ItemRating.None;
    }

    public override ItemsFilter CreateFilter()
    {
      // When inverted, the rating selection is ignored and the base filter is used as is.
      if (this.IsInverted)
      {
        return base.CreateFilter();
      }

      // With an empty selection every rated item matches; with one rating selected, rated items of
      // any other rating fail the first predicate.
      var selectedRatings = this.mActiveRatings;
      return new ItemsFilter(this,
         this.IsInverted,
         (item, filter) => TargetsItemCore(item) && (selectedRatings.IsEmpty() || selectedRatings.Contains(item.ItemRating)),
         (item, filter) => TargetsItemCore(item));
    }

    /// <summary>
    /// Adds only ratings that are not yet active and raises a single Add notification for just
    /// those entries; if none were new, nothing is raised.
    /// </summary>
    internal void ActivateEntries(IEnumerable<RatedItemsFilterEntry> entries)
    {
      var activatedEntries = new List<RatedItemsFilterEntry>();
      foreach (var entry in entries)
      {
        if (this.mActiveRatings.Contains(entry.Rating))
        {
          continue;
        }

        this.mActiveRatings = mActiveRatings.Add(entry.Rating);
        activatedEntries.Add(entry);
      }

      if (activatedEntries.Any())
      {
        this.RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, activatedEntries);
      }
    }

    internal void DeactivateEntries(IEnumerable<RatedItemsFilterEntry> entries)
    {
      var deactivatedEntries = new List<RatedItemsFilterEntry>();

      foreach (var entry in entries)
      {
        if (!this.mActiveRatings.Contains(entry.Rating))
        {
          continue;
        }

        this.mActiveRatings = mActiveRatings.Remove(entry.Rating);
        deactivatedEntries.Add(entry);
        entry.IsActive = false;
      }

      if (deactivatedEntries.Any())
      {
        this.RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, deactivatedEntries);
      }
    }

    protected override RatedItemsFilterContainerChange CreateChangeData()
    {
      return new RatedItemsFilterContainerChange(this.IsInverted);
    }

    /// <summary>
    /// Resets the total, every entry's count and every entry's flags, then has the tracker process
    /// items again, so the background hooks rebuild the counts for the new inversion.
    /// </summary>
    protected override void OnIsInvertedChanged()
    {
      if (this.mContainerTracker != null)
      {
        this.ItemsCount = 0;

        foreach (var entry in this.mRatingEntryMap.Values)
        {
          entry.IsValid = false;
          entry.IsActive = false;
          entry.ItemsCount = 0;
        }

        mContainerTracker.ForceProcessItems();
      }
    }

    protected override void OnDetachFromContainer()
    {
      base.OnDetachFromContainer();

      if (this.mContainerTracker != null)
      {
        // Clears the selection and all entry counts and flags, so nothing carries over to the next
        // container.
        this.mActiveRatings = ImmutableHashSet<ItemRating>.Empty;

        foreach (var entry in this.mRatingEntryMap.Values)
        {
          entry.ItemsCount = 0;
          entry.IsActive = false;
          entry.IsValid = false;
        }
      }
    }

    protected override void OnItemsAddedOnBackground(ItemsContainerTrackerContext<RatedItemsFilterContainerChange> ctx, IBaseItem item)
    {
      if (item.ItemRating != ItemRating.None)
      {
        ctx.Result.IncrementCountDelta(item.ItemRating, 1);
      }
    }

    protected override void OnItemsRemovedOnBackground(ItemsContainerTrackerContext<RatedItemsFilterContainerChange> ctx, IBaseItem item)
    {
      if (item.ItemRating != ItemRating.None)
      {
        ctx.Result.DecrementCountDelta(item.ItemRating, 1);
      }
    }

    /// <summary>
    /// Together with the changed hook below, moving an item from rating A to rating B yields -1 for
    /// A and +1 for B, and a net ItemsDelta of 0.
    /// </summary>
    protected override void ProcessItemPropertyChangingOnBackground(ItemsContainerTrackerContext<RatedItemsFilterContainerChange> ctx, ObjectChangeEventArgs<IBaseItem> changingEventArgs)
    {
      var result = ctx.Result;
      var itemRating = (ItemRating)changingEventArgs.PropertyValue;
      if (itemRating != ItemRating.None)
      {
        result.ItemsDelta -= 1;
        result.DecrementCountDelta(itemRating, 1);
      }
    }

    protected override void ProcessItemPropertyChangedOnBackground(ItemsContainerTrackerContext<RatedItemsFilterContainerChange> ctx, ObjectChangeEventArgs<IBaseItem> changedEventArgs)
    {
      var result = ctx.Result;
      var itemRating = (ItemRating)changedEventArgs.PropertyValue;
      if (itemRating != ItemRating.None)
      {
        result.ItemsDelta += 1;
        result.IncrementCountDelta(itemRating, 1);
      }
    }

    /// <summary>
    /// Adds ItemsDelta to the total first; per-rating changes are applied only if at least one
    /// rating was touched.
    /// </summary>
    protected override void UpdateOnMainThread(ItemsContainerTrackerContext<RatedItemsFilterContainerChange> ctx)
    {
      var result = ctx.Result;
      this.ItemsCount += result.ItemsDelta;

      if (result.ItemRatingChanges.IsEmpty())
      {
        return;
      }

      foreach (var change in result.ItemRatingChanges.Values)
      {
        var ratingEntry = this.mRatingEntryMap[change.Rating];
        ratingEntry.ItemsCount += change.ItemsCountDelta;

        // Count 2 with delta -2 reaches 0, so the entry is deactivated, invalidated and dropped
        // from the selection here without an active-entries notification.
        if (ratingEntry.ItemsCount == 0)
        {
          ratingEntry.IsActive = false;
          ratingEntry.IsValid = false;

          this.mActiveRatings = this.mActiveRatings.Remove(ratingEntry.Rating);
          continue;
        }

        ratingEntry.IsValid = true;
      }

      this.OnItemsAvailableForFiltering();
    }

  }
}
