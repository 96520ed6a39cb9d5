/*
 * Workspace event carrying the full path of an added repository; either constructor may be used.
 */
namespace Connecter.Teamwork.Model {
  public sealed class RepositoryAddedWorkspaceEvent : IWorkspaceEvent {
    public string RepositoryFullPath { get; set; }

    public RepositoryAddedWorkspaceEvent() { }

    public RepositoryAddedWorkspaceEvent(string repositoryFullPath) {
      RepositoryFullPath = repositoryFullPath;
    }
  }
}
