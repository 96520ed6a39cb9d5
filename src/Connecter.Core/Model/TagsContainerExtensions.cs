using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model {

  /// <summary>
  /// Adds convenience functions for tag containers.
  /// </summary>
  public static class TagsContainerExtensions {

    /* Find Tag by given path.
     * The first name of the path is searched among the root tags of the container,
     * the remaining names among the children of the tag found so far.
     */
    public static BusinessObjects.ITag FindByPath(this IRootTagsContainer tagsContainer, BusinessObjects.TagPath path) {
      // An empty path matches nothing and returns null.
      if (path.TagNames.Count == 0) {
        return null;
      }

      // Only the root lookup passes true to FindTagByName; children below are matched by ordinal,
      // case-insensitive name.
      BusinessObjects.ITag ret = tagsContainer.FindTagByName(path.TagNames[0], true);
      if (path.TagNames.Count == 1) {
        return ret;
      }

      if (ret == null) {
        return null;
      }

      // For the path A/B/C, take root A, then child B of A, then child C of B; any miss returns
      // null.
      for (int i = 1; i < path.TagNames.Count; ++i) {
        string currentTagName = path.TagNames[i];
        ret = ret.Children.FirstOrDefault(c => string.Equals(c.Name, currentTagName, System.StringComparison.OrdinalIgnoreCase));
        if (ret == null) {
          return null;
        }
      }

      return ret;
    }

  }
}
