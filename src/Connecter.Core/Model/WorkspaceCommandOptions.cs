/*
 * Selects whether a workspace command also saves changes.
 */
namespace Connecter.Model
{
    public enum WorkspaceCommandOptions
    {
        None = 0,
        SaveChanges = 1
    }
}
