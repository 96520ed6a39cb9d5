/*
 * Targets starred items through IsStarred, which is also the property name passed to the base
 * filter. Its priority of 50 is the lowest among its siblings: Rated 62, Versions 68, Hidden 70
 * and Missing 80.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;

  class StarredItemsFilter : AdditionalItemsFilterBase<DummyDynamicFilterEntry, AdditionalFilterContainerChange>
  {
    public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.StarredItemsFilter";
    public override string IconResourceName => "StarIconGeometry";

    protected override string ItemPropertyName => "IsStarred";

    public StarredItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher) :
      base(group, dispatcher, FilterID, "Starred", "Filter starred assets")
    {
      this.OrderingPriority = 50;
    }

    protected override bool TargetsItemCore(IBaseItem item) => item.IsStarred;
  }
}
