using System.Threading.Tasks;

namespace Connecter.Model {

  /// <summary>
  /// Adds convenience functions to the ITagsManager interface.
  /// </summary>
  public static class ITagsManagerExtensions {

    /// <summary>
    /// Draws a new guid from GuidGenerator and forwards to the guid-taking AddTagAsync.
    /// </summary>
    public static Task<BusinessObjects.ITag> AddTagAsync(this ITagsManager tagsManager, string name, BusinessObjects.ITag parent) {
      return tagsManager.AddTagAsync(Connecter.GuidGenerator.NewGuid(), name, parent);
    }

  }
}
