/*
 * Workspace event for a removed repository, giving its full path and whether it was a user root.
 */
namespace Connecter.Teamwork.Model {
  public sealed class RepositoryRemovedWorkspaceEvent : IWorkspaceEvent {
    public bool IsUserRoot { get; set; }

    public string RepositoryFullPath { get; set; }

    public RepositoryRemovedWorkspaceEvent() { }

    /// <summary>
    /// The flag comes first, then the path.
    /// </summary>
    public RepositoryRemovedWorkspaceEvent(bool isUserRoot, string repositoryFullPath) {
      IsUserRoot = isUserRoot;
      RepositoryFullPath = repositoryFullPath;
    }
  }
}
