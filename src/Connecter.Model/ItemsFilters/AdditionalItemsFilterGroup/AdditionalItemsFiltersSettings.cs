/*
 * Holds two shared flags, for showing missing items and for showing hidden items, and folds them
 * into one AdditionalItemsFiltersOptions value. Each setter returns early when the value is
 * unchanged, so a notification is raised only on a real change.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
  using Connecter.Model.Items;
  using sybelio.ComponentModel;
  using System.ComponentModel.Composition;

  /// <summary>
  /// Shared creation gives importers of either exported type the same instance within the
  /// container.
  /// </summary>
  [Export(typeof(IAdditionalItemsFiltersSettings))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(AdditionalItemsFiltersSettings))]
  class AdditionalItemsFiltersSettings : NotifyingPropertyChangeObject, IAdditionalItemsFiltersSettings
  {
    private bool mShowMissingItems;
    public bool ShowMissingItems
    {
      get
      {
        return mShowMissingItems;
      }
      set
      {
        if (mShowMissingItems == value)
        {
          return;
        }

        mShowMissingItems = value;
        OnPropertyChanged("ShowMissingItems");
      }
    }

    private bool mShowHiddenItems;
    public bool ShowHiddenItems
    {
      get
      {
        return mShowHiddenItems;
      }
      set
      {
        if (mShowHiddenItems == value)
        {
          return;
        }

        mShowHiddenItems = value;
        OnPropertyChanged("ShowHiddenItems");
      }
    }

    /// <summary>
    /// Both flags set gives ShowBoth; for example, hidden true and missing false gives
    /// ShowHiddenItems, and neither gives ShowNone.
    /// </summary>
    public AdditionalItemsFiltersOptions ToOptions()
    {
      if (ShowHiddenItems && ShowMissingItems)
      {
        return AdditionalItemsFiltersOptions.ShowBoth;
      }

      if (ShowHiddenItems)
      {
        return AdditionalItemsFiltersOptions.ShowHiddenItems;
      }

      if (ShowMissingItems)
      {
        return AdditionalItemsFiltersOptions.ShowMissingItems;
      }

      return AdditionalItemsFiltersOptions.ShowNone;
    }
  }
}
