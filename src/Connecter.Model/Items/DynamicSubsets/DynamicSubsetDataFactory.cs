/*
 * Captures the application's current view as a DynamicSubsetData snapshot that can be saved and
 * restored later. It records the source of the items: a search across all folders or tags, a
 * search in the selected folder or tags, the selected folder, or the selected tags. It adds the
 * display name, stacking settings, sorting state, every filter state and the additional filter
 * settings. The async entry point hands the capture to the current-state service with
 * SendWorkAsync. It yields null when the state matches none of these sources.
 */
#region Using Directives

using Connecter.Model.BusinessObjects;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;

#endregion

namespace Connecter.Model.Items.DynamicSubsets
{
  internal class DynamicSubsetDataFactory
  {
    #region Construction

    public DynamicSubsetDataFactory(
      IItemsFiltersManager itemsFiltersManager,
      ICurrentStateService currentStateService,
      IItemsSortingManager itemsSortersManager,
      IAdditionalItemsFiltersSettings additionalItemsFiltersSettings)
    {
      mItemsSortersManager = itemsSortersManager;
      mItemsFiltersManager = itemsFiltersManager;
      mCurrentStateService = currentStateService;
      mAdditionalItemsFiltersSettings = additionalItemsFiltersSettings;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Awaits SendWorkAsync at DispatcherPriority.Normal instead of calling TryCreateSource
    /// directly. A null result means the current state cannot be turned into a subset.
    /// </summary>
    public async Task<DynamicSubsetData> TryCreateSourceFromCurrentStateAsync()
    {
      return await mCurrentStateService.SendWorkAsync(TryCreateSource, DispatcherPriority.Normal);
    }

    #region Helpers

    /// <summary>
    /// Builds a display name from the names of the selected tags, joined by ", ". The length limit
    /// is checked only after a name has been appended, so the name that crosses the limit is kept
    /// whole. Example: "Alpha", "Beta", "Gamma" gives "Alpha, " (7), then "Alpha, Beta, " (13),
    /// then "Alpha, Beta, Gamma, " (20). That is not over 20, so the loop continues, and the final
    /// trim leaves "Alpha, Beta, Gamma".
    /// </summary>
    string GetNameFromTags(IEnumerable<ITag> selectedTags)
    {
      StringBuilder sb = new StringBuilder();
      foreach (ITag tag in selectedTags)
      {
        sb.AppendFormat("{0}, ", tag.Name);
        if (sb.Length > MaxNameFromTagsCharsCount)
          break;
      }

      // Removes two characters, the length of the ", " appended after each name, so the result
      // does not end with a separator.
      StringUtil.RemoveLastChars(sb, 2);

      return sb.ToString();
    }

    /// <summary>
    /// Chooses the source in priority order. Search mode is checked first, and its name is the
    /// search string. Outside search mode, a selected repository wins over selected tags.
    /// </summary>
    DynamicSubsetData TryCreateSource()
    {
      if (mCurrentStateService.ItemsMode.IsSearchMode())
      {
        switch (mCurrentStateService.ItemsMode)
        {
          case ItemsSupplyMode.SearchInAllFolders:
            return new DynamicSubsetData(
              mCurrentStateService.ItemsSearchString,
              new SearchInAllFoldersDynamicSubsetSource(mCurrentStateService.ItemsSearchString),
              mCurrentStateService.StackingSettings,
              mItemsSortersManager.GetState(),
              mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
              mAdditionalItemsFiltersSettings.GetState());

          // Reads SelectedRepository.DirectoryPath without a null check, unlike the non-search
          // branch.
          case ItemsSupplyMode.SearchInSelectedFolder:
            return new DynamicSubsetData(
              mCurrentStateService.ItemsSearchString,
              new SearchInSelectedFolderDynamicSubsetSource(mCurrentStateService.ItemsSearchString, mCurrentStateService.SelectedRepository.DirectoryPath),
              mCurrentStateService.StackingSettings,
              mItemsSortersManager.GetState(),
              mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
              mAdditionalItemsFiltersSettings.GetState());

          case ItemsSupplyMode.SearchInAllTags:
            return new DynamicSubsetData(
              mCurrentStateService.ItemsSearchString,
              new SearchInAllTagsDynamicSubsetSource(mCurrentStateService.ItemsSearchString),
              mCurrentStateService.StackingSettings,
              mItemsSortersManager.GetState(),
              mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
              mAdditionalItemsFiltersSettings.GetState());

          // The source stores only the tag IDs, not the tag objects.
          case ItemsSupplyMode.SearchInSelectedTags:
            return new DynamicSubsetData(
              mCurrentStateService.ItemsSearchString,
              new SearchInSelectedTagsDynamicSubsetSource(mCurrentStateService.ItemsSearchString, mCurrentStateService.TagsSelection.SelectedTags.Select(t => t.ID).ToArray()),
              mCurrentStateService.StackingSettings,
              mItemsSortersManager.GetState(),
              mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
              mAdditionalItemsFiltersSettings.GetState());
        }
      }
      else
      {
        // Uses the folder's own name as the subset name, so a selected folder takes precedence
        // even when tags are also selected.
        if (null != mCurrentStateService.SelectedRepository)
        {
          return new DynamicSubsetData(
            mCurrentStateService.SelectedRepository.DirectoryPath.Name.Value,
            new DirectoryDynamicSubsetSource(mCurrentStateService.SelectedRepository.DirectoryPath),
            mCurrentStateService.StackingSettings,
            mItemsSortersManager.GetState(),
            mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
            mAdditionalItemsFiltersSettings.GetState());
        }
        else if (mCurrentStateService.TagsSelection.HasSelectedTags)
        {
          // The IntersectTags flag picks the tag-combining mode stored with the source.
          return new DynamicSubsetData(
            GetNameFromTags(mCurrentStateService.TagsSelection.SelectedTags),
            new TagsDynamicSubsetSource(
              mCurrentStateService.TagsSelection.SelectedTags.Select(t => t.ID).ToArray(),
              mCurrentStateService.IntersectTags ? IntersectTagsMode.InersectTags : IntersectTagsMode.Normal),
            mCurrentStateService.StackingSettings,
            mItemsSortersManager.GetState(),
            mItemsFiltersManager.ItemsFilters.GetStates().ToArray(),
            mAdditionalItemsFiltersSettings.GetState());
        }
      }

      // Reached for any search mode the switch does not list, or when neither a repository nor
      // tags are selected.
      return null;
    }

    #endregion

    #endregion

    #region Data

    /// <summary>
    /// Soft limit on the tag-based name. The result can exceed it by up to one tag name.
    /// </summary>
    const int MaxNameFromTagsCharsCount = 20;
    readonly ICurrentStateService mCurrentStateService;
    readonly IItemsSortingManager mItemsSortersManager;
    readonly IItemsFiltersManager mItemsFiltersManager;
    readonly IAdditionalItemsFiltersSettings mAdditionalItemsFiltersSettings;

    #endregion
  }
}
