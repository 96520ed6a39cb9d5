namespace Connecter.Teamwork.Tags
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Threading.Tasks;
  using System.Windows.Media;
  using Connecter.Model;
  using Connecter.Model.BusinessObjects;

  /// <summary>
  /// The one ITagsManager export (all parts share one container). When composed it takes the
  /// manager of the active workspace, as ActiveWorkspaceServiceProvider does: the teamwork
  /// TagsManager (ordering priorities kept as tag attributes) when a team workspace is set on
  /// ITeamworkModuleState, the personal one otherwise; the other is never created.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(ITagsManager))]
  class ActiveWorkspaceTagsManager : ITagsManager
  {
    readonly ITagsManager mManager;

    [ImportingConstructor]
    public ActiveWorkspaceTagsManager(ITeamworkModuleState teamworkModuleState,
      Lazy<TagsManager> teamworkManager, [Import("PersonalTagsManager")] Lazy<ITagsManager> personalManager)
    {
      mManager = teamworkModuleState.ActiveWorkspace != null ? teamworkManager.Value : personalManager.Value;
    }

    public string DefaultIconID => mManager.DefaultIconID;

    public Color DefaultTagColor => mManager.DefaultTagColor;

    public ITag CreateDummyTag(string name, double orderingPriority) => mManager.CreateDummyTag(name, orderingPriority);

    public Task LoadRootTagsAsync() => mManager.LoadRootTagsAsync();

    public Task<ITag> GetTagByGuidAsync(Guid guid) => mManager.GetTagByGuidAsync(guid);

    public Task<IEnumerable<ITag>> GetTagsByGuidsAsync(IEnumerable<Guid> tagGuids) => mManager.GetTagsByGuidsAsync(tagGuids);

    public Task<ITag> AddTagAsync(Guid guid, string name, ITag parent) => mManager.AddTagAsync(guid, name, parent);

    public Task DeleteTagAsync(ITag tag) => mManager.DeleteTagAsync(tag);

    public Task AddChildTagAsync(ITag parent, ITag child) => mManager.AddChildTagAsync(parent, child);

    public Task MoveTagAsync(ITag tagToMove, ITag targetTag, bool moveBefore) => mManager.MoveTagAsync(tagToMove, targetTag, moveBefore);

    public Task RenameTagAsync(ITag tag, string newName) => mManager.RenameTagAsync(tag, newName);

    public Task UpdateTagColorAsync(ITag tag, TagColor tagColor, bool removeColorsFromChildren) => mManager.UpdateTagColorAsync(tag, tagColor, removeColorsFromChildren);

    public Task UpdateTagIconAsync(ITag tag, TagIcon tagIcon, bool removeIconsFromChildren) => mManager.UpdateTagIconAsync(tag, tagIcon, removeIconsFromChildren);

    public Task UpdateShowFilesInSubtagsAsync(ITag tag, ShowFilesInSubtagsData value) => mManager.UpdateShowFilesInSubtagsAsync(tag, value);
  }
}
