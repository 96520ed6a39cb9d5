/*
 * Describes a dynamic subset defined by a set of tag IDs and how they are intersected.
 */
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
  public class TagsDynamicSubsetSource : IDynamicSubsetSource
  {
    public DynamicSubsetType Type { get { return DynamicSubsetType.Tags; } }
    public IntersectTagsMode IntersectTagsMode { get; private set; }
    public IEnumerable<long> TagsIDs { get; private set; }

    public TagsDynamicSubsetSource(IEnumerable<long> tagsIDs, IntersectTagsMode intersectTagsMode)
    {
      TagsIDs = tagsIDs;
      IntersectTagsMode = intersectTagsMode;
    }

    /// <summary>
    /// Matches whenever normal mode is active and any tags are selected; neither TagsIDs nor
    /// IntersectTagsMode is compared with the current selection.
    /// </summary>
    public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
    {
      return
        currentStateService.ItemsMode == ItemsSupplyMode.Normal &&
        currentStateService.TagsSelection.HasSelectedTags;
    }
  }
}
