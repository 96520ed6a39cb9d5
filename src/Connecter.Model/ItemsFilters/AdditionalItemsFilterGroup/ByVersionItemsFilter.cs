/*
 * Filter that targets items having versions, enabled only while the version control system reports
 * itself enabled. The enabled state is read once at construction and refreshed through the
 * dispatcher whenever the version control system's enabled state or the internal-features state
 * changes.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Items;
  using Connecter.Services;
  using System;

  class ByVersionItemsFilter : AdditionalItemsFilterBase<DummyDynamicFilterEntry, AdditionalFilterContainerChange>
  {
    public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.ByVersionItemsFilter";
    private readonly IVersionControlSystem mVersionControlSystem;

    public override string IconResourceName => "VersionControlIconGeometry";

    protected override string ItemPropertyName => "Versions";

    public ByVersionItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher, IVersionControlSystem versionControlSystem) :
      base(group, dispatcher, FilterID, "Description", "Filter assets with versions")
    {
      this.mVersionControlSystem = versionControlSystem;
      this.OrderingPriority = 68;

      // Sets the starting state, since the handlers below react only to later changes.
      this.RefreshIsEnabled();

      Connecter.InternalFeaturesState.AreInternalFeaturesEnabledChanged += this.OnAreInternalFeaturesEnabledChangedEventHandler;
      this.mVersionControlSystem.IsEnabledChanged += this.OnVersionControlIsEnabledChangedEventHandler;
    }

    protected override bool TargetsItemCore(IBaseItem item)
    {
      return item.HasVersions();
    }

    private void RefreshIsEnabled()
    {
      this.IsEnabled = this.mVersionControlSystem.IsEnabled;
    }

    private void OnVersionControlIsEnabledChangedEventHandler(object sender, EventArgs e)
    {
      // BeginInvoke queues the refresh to run asynchronously on the dispatcher rather than on the
      // thread that raised the event.
      this.mDispatcher.BeginInvoke(() =>
      {
        this.RefreshIsEnabled();
      });
    }

    private void OnAreInternalFeaturesEnabledChangedEventHandler(object sender, EventArgs e)
    {
      // Refreshes the same way; RefreshIsEnabled reads only the version control state, not the
      // internal-features state itself.
      this.mDispatcher.BeginInvoke(() =>
      {
        this.RefreshIsEnabled();
      });
    }
  }
}
