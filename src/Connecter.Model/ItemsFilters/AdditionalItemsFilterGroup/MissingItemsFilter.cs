/*
 * Targets items whose file is missing from the file system according to IsFileMissingInFS, which
 * is also the property name given to the base class. Its priority of 80 is the highest among its
 * siblings: Starred 50, Rated 62, Versions 68 and Hidden 70.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;

  class MissingItemsFilter : AdditionalItemsFilterBase<DummyDynamicFilterEntry, AdditionalFilterContainerChange>
  {
    public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.MissingItemsFilter";
    public override string IconResourceName => "MissingItemsFilterIconGeometry";

    protected override string ItemPropertyName => "IsFileMissingInFS";

    public MissingItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher) :
      base(group, dispatcher, FilterID, "Missing", "Filter missing assets")
    {
      this.OrderingPriority = 80;
    }

    protected override bool TargetsItemCore(IBaseItem item) => item.IsFileMissingInFS;
  }
}
