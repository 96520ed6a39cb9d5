/*
 * Targets items whose IsHidden flag is set, and passes IsHidden to the base class as the item
 * property name. Its ordering priority of 70 falls between the versions filter at 68 and the
 * missing filter at 80.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;

  class HiddenItemsFilter : AdditionalItemsFilterBase<DummyDynamicFilterEntry, AdditionalFilterContainerChange>
  {
    public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.HiddenItemsFilter";
    public override string IconResourceName => "HiddenAssetIconGeometry";

    protected override string ItemPropertyName => "IsHidden";

    public HiddenItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher) :
      base(group, dispatcher, FilterID, "Hidden", "Filter hidden assets")
    {
      this.OrderingPriority = 70;
    }

    protected override bool TargetsItemCore(IBaseItem item) => item.IsHidden;
  }
}
