/*
 * Workspace event pairing a repository's previous full path with its new one; both are plain
 * strings, settable after the parameterless constructor.
 */
namespace Connecter.Teamwork.Model {
  public sealed class RepositoryFullPathChangedWorkspaceEvent : IWorkspaceEvent {
    public string RepositoryFullPath { get; set; }

    public string NewFullPath { get; set; }

    public RepositoryFullPathChangedWorkspaceEvent() { }

    public RepositoryFullPathChangedWorkspaceEvent(string repositoryFullPath, string newFullPath) {
      RepositoryFullPath = repositoryFullPath;
      NewFullPath = newFullPath;
    }
  }
}
