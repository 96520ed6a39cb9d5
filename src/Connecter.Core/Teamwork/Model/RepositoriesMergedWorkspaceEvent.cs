/*
 * Workspace event naming, by full path, a repository and the target repository it was merged into;
 * the parameterless constructor allows setting both properties afterward.
 */
namespace Connecter.Teamwork.Model {
  public sealed class RepositoriesMergedWorkspaceEvent : IWorkspaceEvent {
    public string RepositoryFullPath { get; set; }

    public string TargetRepositoryFullPath { get; set; }

    public RepositoriesMergedWorkspaceEvent() { }

    public RepositoriesMergedWorkspaceEvent(string repositoryFullPath, string targetRepositoryFullPath) {
      RepositoryFullPath = repositoryFullPath;
      TargetRepositoryFullPath = targetRepositoryFullPath;
    }
  }
}
