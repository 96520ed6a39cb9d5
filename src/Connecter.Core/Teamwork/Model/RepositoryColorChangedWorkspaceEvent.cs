/*
 * Workspace event recording a repository's full path and its new color, with the color held as a
 * string rather than a color type.
 */
namespace Connecter.Teamwork.Model {
  public sealed class RepositoryColorChangedWorkspaceEvent : IWorkspaceEvent {
    public string RepositoryFullPath { get; set; }

    public string Color { get; set; }

    public RepositoryColorChangedWorkspaceEvent() { }

    public RepositoryColorChangedWorkspaceEvent(string repositoryFullPath, string color) {
      RepositoryFullPath = repositoryFullPath;
      Color = color;
    }
  }
}
