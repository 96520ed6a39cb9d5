/*
 * Holds everything that defines a saved dynamic subset: its name, position, item source, filter,
 * stacking, sorting and additional-filter settings. The properties have public setters alongside
 * the constructors, and the arrays and settings objects are stored by reference rather than
 * copied.
 */
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
  public class DynamicSubsetData
  {
    public string Name { get; set; }
    public int Index { get; set; }
    public IDynamicSubsetSource Source { get; set; }
    public ItemsFilterState[] ItemsFilterStates { get; set; }
    public StackingSettings StackingSettings { get; set; }
    public ItemSortingState ItemSortingState { get; set; }
    public AdditionalItemsFiltersSettingsState AdditionalItemsFiltersSettings { get; set; }

    public DynamicSubsetData() { }

    /// <summary>
    /// Convenience overload that forwards to the full constructor with index 0, so subsets built
    /// through it all start at the same position until Index is set.
    /// </summary>
    public DynamicSubsetData(string name, IDynamicSubsetSource source, StackingSettings stackingSettings, ItemSortingState itemSortingState, ItemsFilterState[] itemsFilterStates, AdditionalItemsFiltersSettingsState additionalItemsFiltersSettings)
      : this(name, 0, source, stackingSettings, itemSortingState, itemsFilterStates, additionalItemsFiltersSettings)
    {
    }

    /// <summary>
    /// Argument order differs from property order: stackingSettings comes before sorting and filter
    /// states, so positional calls must follow this signature.
    /// </summary>
    public DynamicSubsetData(string name, int index, IDynamicSubsetSource source, StackingSettings stackingSettings, ItemSortingState itemSortingState, ItemsFilterState[] itemsFilterStates, AdditionalItemsFiltersSettingsState additionalItemsFiltersSettings)
    {
      Name = name;
      Source = source;
      Index = index;
      StackingSettings = stackingSettings;
      ItemSortingState = itemSortingState;
      ItemsFilterStates = itemsFilterStates;
      AdditionalItemsFiltersSettings = additionalItemsFiltersSettings;
    }
  }
}
